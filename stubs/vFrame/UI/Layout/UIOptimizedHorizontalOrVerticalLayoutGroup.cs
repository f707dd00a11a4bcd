// Replacement for vFrame's vFrame.UI.Layout.Optimized.UIOptimizedHorizontalOrVerticalLayoutGroup: a row or
// column whose items the owner supplies. For each index below ItemCount, in order, onItemRequest(index) is asked
// for the item; a null answer stops the filling until ReplaceItem puts an item in, or ItemCount changes (the
// filling goes on at the next frame). Items taken away go back through onItemRelease(index, item).
// ForceRebuildItems releases every item and asks again at once; ClearItems releases them all. Nothing is laid
// out: every item is shown (no scrolling window), in index order.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace vFrame.UI.Layout.Optimized
{
    public class UIOptimizedHorizontalOrVerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        public event Func<int, RectTransform> onItemRequest;
        public event Action<int, RectTransform> onItemRelease;

        private readonly List<RectTransform> _items = new List<RectTransform>();
        private int _itemCount;
        private bool _dirty;

        public int ItemCount
        {
            get => _itemCount;
            set
            {
                value = Mathf.Max(0, value);
                if (_itemCount != value)
                {
                    _itemCount = value;
                    _dirty = true;
                }
            }
        }

        public void ForceRebuildItems()
        {
            Release(0);
            Fill();
        }

        public void ClearItems()
        {
            Release(0);
            _dirty = false;
        }

        /// <summary>
        /// Puts the item at the index in place of what was there (which is not released).
        /// </summary>
        public void ReplaceItem(int index, RectTransform item)
        {
            if (index < 0 || index >= _itemCount)
            {
                return;
            }

            while (_items.Count <= index)
            {
                _items.Add(null);
            }

            _items[index] = item;
            if (item)
            {
                item.SetParent(transform, false);
                Order();
            }

            _dirty = true;
        }

        private void Update()
        {
            if (_dirty)
            {
                Release(_itemCount);
                Fill();
            }
        }

        private void Release(int from)
        {
            for (var i = _items.Count - 1; i >= from; i--)
            {
                var item = _items[i];
                _items.RemoveAt(i);
                if (item != null)
                {
                    onItemRelease?.Invoke(i, item);
                }
            }
        }

        private void Fill()
        {
            _dirty = false;
            while (_items.Count < _itemCount)
            {
                _items.Add(null);
            }

            for (var i = 0; i < _itemCount && i < _items.Count; i++)
            {
                if (_items[i] != null)
                {
                    continue;
                }

                var item = onItemRequest?.Invoke(i);
                if (item == null)
                {
                    break;
                }

                if (i < _items.Count)
                {
                    _items[i] = item;
                    item.SetParent(transform, false);
                }
            }

            Order();
        }

        private void Order()
        {
            foreach (var item in _items)
            {
                if (item)
                {
                    item.SetAsLastSibling();
                }
            }
        }
    }
}
