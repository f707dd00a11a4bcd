/*
 * Holds an ordered queue of goods ids waiting to drop from a goods entity. GoodsDrop is built
 * either from ready items or from raw ids. Callers read the head, a count or all ids. Drop removes
 * a prefix from the front, and RemoveAll strips every entry with one id.
 */
using System.Collections.Generic;

namespace Hotfix.Game.Entities
{
    public class GoodsDropItem
    {
        public int GoodsId;

        public GoodsDropItem(int goodsId)
        {
            GoodsId = goodsId;
        }
    }

    public class GoodsDrop
    {
        /// <summary>
        /// Set only by Drop and never cleared in this class, so once true it stays true for the
        /// life of this GoodsDrop.
        /// </summary>
        private bool _red;
        private readonly List<GoodsDropItem> _items = new List<GoodsDropItem>();

        public GoodsDrop(IEnumerable<GoodsDropItem> items)
        {
            _items.AddRange(items);
        }

        public GoodsDrop(IEnumerable<int> goodsIds)
        {
            foreach (var goodsId in goodsIds)
            {
                _items.Add(new GoodsDropItem(goodsId));
            }
        }

        public List<int> GetGoodsDropIds()
        {
            var result = new List<int>();
            foreach (var item in _items)
            {
                result.Add(item.GoodsId);
            }
            return result;
        }

        public bool IsEmpty()
        {
            return _items.Count == 0;
        }

        public int GetDropCount()
        {
            return _items.Count;
        }

        public GoodsDropItem GetFirstDropItem()
        {
            return IsEmpty() ? null : _items[0];
        }

        /// <summary>
        /// Unchecked index: anything outside 0 to GetDropCount() - 1 throws from the list indexer.
        /// </summary>
        public GoodsDropItem GetDropItemByIndex(int index)
        {
            return _items[index];
        }

        /// <summary>
        /// count must lie within 0 to GetDropCount(). With 5 items, Drop(2) removes the first two
        /// and leaves three, so _red becomes true; Drop(5) empties the list and leaves _red as it
        /// was.
        /// </summary>
        public void Drop(int count)
        {
            _items.RemoveRange(0, count);
            if (!IsEmpty())
            {
                _red = true;
            }
        }

        public bool GetRed()
        {
            return _red;
        }

        public void RemoveAll(int goodsId)
        {
            _items.RemoveAll(dropItem => dropItem.GoodsId == goodsId);
        }
    }
}
