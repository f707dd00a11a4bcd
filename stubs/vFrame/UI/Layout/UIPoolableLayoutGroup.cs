// Replacement for vFrame's poolable layout groups (vFrame.UI.Layout.Poolable): a group shows ItemCount items
// made from a template child (its first child, else a child "Item" made for it; kept inactive), reusing the
// objects of disabled items. Each shown item raises onItemEnabled(item, index) and each one taken away
// onItemDisabled(item, index). Setting ItemCount applies at the next frame; ForceRebuildItems takes every item
// away and shows them again at once; ClearItems takes them all away. Nothing is laid out: every item is shown
// (no scrolling window), in index order after the templates, named after the template with the index.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace vFrame.UI.Layout.Poolable
{
    public class UIPoolableLayoutGroup : LayoutGroup
    {
        public class ItemEvent : UnityEvent<RectTransform, int>
        {
        }

        /// <summary>
        /// One kind of item: its template, the live items by index and the pooled objects.
        /// </summary>
        protected sealed class Slots
        {
            public RectTransform Template;
            public readonly List<RectTransform> Items = new List<RectTransform>();
            public readonly List<RectTransform> Pool = new List<RectTransform>();
        }

        private sealed class State
        {
            public UIPoolableLayoutGroup Owner;
            public Slots Items;
        }

        public ItemEvent onItemEnabled = new ItemEvent();
        public ItemEvent onItemDisabled = new ItemEvent();

        public ScrollRect ScrollRect { get; set; }
        public RectTransform Viewport { get; set; }

        private int _itemCount;
        private bool _dirty;
        private State _state;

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

        public void ForceRebuildItems(bool immediately = false)
        {
            DisableAll();
            Rebuild();
        }

        public void ClearItems()
        {
            DisableAll();
            _dirty = false;
        }

        private void Update()
        {
            if (_dirty)
            {
                Rebuild();
            }
        }

        /// <summary>
        /// A copy made by Instantiate starts with no items of its own.
        /// </summary>
        private State GetState()
        {
            if (_state == null || _state.Owner != this)
            {
                _state = new State {Owner = this};
                _state.Items = new Slots {Template = FindTemplate(0, "Item")};
            }

            return _state;
        }

        protected Slots ItemSlots => GetState().Items;

        /// <summary>
        /// The child at childIndex, else a child of that name (a blank loaded prefab makes it), else a new one.
        /// </summary>
        protected RectTransform FindTemplate(int childIndex, string templateName)
        {
            var template = transform.childCount > childIndex ? transform.GetChild(childIndex) : transform.Find(templateName);
            var go = template ? template.gameObject : new GameObject(templateName, typeof(RectTransform));
            go.transform.SetParent(transform, false);
            go.SetActive(false);
            return (RectTransform) go.AddComponent<RectTransform>();
        }

        protected virtual void DisableAll()
        {
            SyncSlots(ItemSlots, 0, null, onItemDisabled, onItemEnabled);
        }

        protected virtual void Rebuild()
        {
            _dirty = false;
            SyncSlots(ItemSlots, _itemCount, null, onItemDisabled, onItemEnabled);
            for (var i = 0; i < ItemSlots.Items.Count; i++)
            {
                PlaceLast(ItemSlots.Items[i]);
            }
        }

        protected static void PlaceLast(RectTransform item)
        {
            if (item)
            {
                item.SetAsLastSibling();
            }
        }

        /// <summary>
        /// Takes away the items at or past size or not wanted, then shows the missing wanted ones below size.
        /// </summary>
        protected void SyncSlots(Slots slots, int size, System.Predicate<int> wanted, ItemEvent disabled,
                                 ItemEvent enabled)
        {
            var items = slots.Items;
            for (var i = items.Count - 1; i >= 0; i--)
            {
                var item = items[i];
                if (item == null || i < size && (wanted == null || wanted(i)))
                {
                    continue;
                }

                items[i] = null;
                disabled.Invoke(item, i);
                if (item)
                {
                    item.gameObject.SetActive(false);
                    slots.Pool.Add(item);
                }
            }

            if (items.Count > size)
            {
                items.RemoveRange(size, items.Count - size);
            }

            while (items.Count < size)
            {
                items.Add(null);
            }

            for (var i = 0; i < size; i++)
            {
                if (items[i] != null || wanted != null && !wanted(i))
                {
                    continue;
                }

                var item = TakeFromPool(slots);
                item.name = slots.Template.name + i;
                item.SetAsLastSibling();
                items[i] = item;
                item.gameObject.SetActive(true);
                enabled.Invoke(item, i);
            }
        }

        private RectTransform TakeFromPool(Slots slots)
        {
            while (slots.Pool.Count > 0)
            {
                var pooled = slots.Pool[slots.Pool.Count - 1];
                slots.Pool.RemoveAt(slots.Pool.Count - 1);
                if (pooled)
                {
                    return pooled;
                }
            }

            var go = Object.Instantiate(slots.Template.gameObject, transform, false);
            return (RectTransform) go.transform;
        }
    }

    public class UIPoolableHorizontalLayoutGroup : UIPoolableLayoutGroup
    {
    }

    /// <summary>
    /// A grid whose items have banners between them: BannerIndexes lists the item positions a banner goes
    /// before (the item count itself puts one after the last item). Banners come from the second template
    /// child (else a child "Banner") and raise onBannerEnabled/onBannerDisabled with their position.
    /// </summary>
    public class UIPoolableBannerGridLayoutGroup : UIPoolableLayoutGroup
    {
        public ItemEvent onBannerEnabled = new ItemEvent();
        public ItemEvent onBannerDisabled = new ItemEvent();

        public List<int> BannerIndexes { get; set; } = new List<int>();

        private Slots _banners;
        private UIPoolableBannerGridLayoutGroup _bannersOwner;

        private Slots BannerSlots
        {
            get
            {
                if (_banners == null || _bannersOwner != this)
                {
                    var items = ItemSlots;
                    _banners = new Slots {Template = FindTemplate(1, "Banner")};
                    _bannersOwner = this;
                }

                return _banners;
            }
        }

        protected override void DisableAll()
        {
            SyncSlots(BannerSlots, 0, null, onBannerDisabled, onBannerEnabled);
            base.DisableAll();
        }

        protected override void Rebuild()
        {
            var banners = BannerSlots;
            SyncSlots(banners, ItemCount + 1, i => BannerIndexes != null && BannerIndexes.Contains(i), onBannerDisabled,
                onBannerEnabled);
            base.Rebuild();
            var items = ItemSlots.Items;
            for (var i = 0; i <= ItemCount; i++)
            {
                PlaceLast(i < banners.Items.Count ? banners.Items[i] : null);
                PlaceLast(i < items.Count ? items[i] : null);
            }
        }
    }
}
