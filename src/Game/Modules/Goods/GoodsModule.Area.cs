using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;

namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// Goods of the fogged areas. When an area comes out of the fog (Locked to Unactivated) its
    /// starting goods are placed from the tile config, unactivated; the fog view shows them once its
    /// animation has played. When the area is activated its blocks open and its goods wake up.
    /// </summary>
    public partial class GoodsModule
    {
        /// <summary>
        /// Goods placed for an area whose views the fog has not shown yet.
        /// </summary>
        private readonly HashSet<ulong> _hiddenAreaGoods = new HashSet<ulong>();

        /// <summary>
        /// Places the starting goods of the area's tiles (those not already standing there) as
        /// unactivated goods, with views at once or later (ShowGoodsByArea). Returns the new ids.
        /// </summary>
        public List<ulong> CreateGoodsByArea(Area area, bool createGoodsView)
        {
            var ids = CreateAreaInitialGoods(area, GoodsState.Unactivated);
            if (ids.Count <= 0)
            {
                return ids;
            }

            if (createGoodsView)
            {
                Dispatch(EventIdDef.GoodsViewAdd, new GoodsViewAddContext(0, ids, true));
            }
            else
            {
                _hiddenAreaGoods.UnionWith(ids);
            }

            return ids;
        }

        /// <summary>
        /// Shows the goods of an area whose fog has lifted to the unactivated look.
        /// </summary>
        public void ShowGoodsByArea(Area area)
        {
            if (area == null)
            {
                return;
            }

            var hidden = GetAreaGoods(area).Where(id => _hiddenAreaGoods.Remove(id)).ToList();
            if (hidden.Count > 0)
            {
                Dispatch(EventIdDef.GoodsViewAdd, new GoodsViewAddContext(0, hidden, true));
            }
        }

        /// <summary>
        /// Activates an area's goods: its blocks open and its goods become normal (placing any
        /// starting goods not placed yet). With refreshView their views change at once, otherwise
        /// when the fog view calls RefreshGoodsByArea after its animation.
        /// </summary>
        public void ActivateGoodsByArea(Area area, bool refreshView)
        {
            if (area == null)
            {
                return;
            }

            var blocks = _blockModule.GetAreaBlocks(area.Id);
            if (blocks != null)
            {
                foreach (var block in blocks)
                {
                    block.State = BlockState.Open;
                }
            }

            var created = CreateAreaInitialGoods(area, GoodsState.Normal);
            _hiddenAreaGoods.UnionWith(created);
            var ids = GetAreaGoods(area);
            foreach (var id in ids)
            {
                var entity = GetGoodsEntity(id);
                if (entity != null)
                {
                    entity.State = GoodsState.Normal;
                }
            }

            if (refreshView)
            {
                RefreshGoodsByArea(area);
            }
        }

        /// <summary>
        /// Brings the views of an area's goods up to date (after the fog has gone), creating those
        /// not shown yet.
        /// </summary>
        public void RefreshGoodsByArea(Area area)
        {
            if (area == null)
            {
                return;
            }

            var ids = GetAreaGoods(area);
            var hidden = ids.Where(id => _hiddenAreaGoods.Remove(id)).ToList();
            var shown = ids.Except(hidden).ToList();
            if (hidden.Count > 0)
            {
                Dispatch(EventIdDef.GoodsViewAdd, new GoodsViewAddContext(0, hidden, true));
            }

            if (shown.Count > 0)
            {
                Dispatch(EventIdDef.GoodsViewUpdate, shown);
            }
        }

        private List<ulong> CreateAreaInitialGoods(Area area, GoodsState state)
        {
            var ids = new List<ulong>();
            if (area == null)
            {
                return ids;
            }

            var blocks = _blockModule.GetAreaBlocks(area.Id);
            if (blocks == null)
            {
                return ids;
            }

            foreach (var block in blocks.ToList())
            {
                if (block.InitialGoodsId <= 0 || GetGoodsByLocation(block.Coords) != 0)
                {
                    continue;
                }

                var entity = CreateGoods(block.InitialGoodsId, block.Coords, state);
                if (entity == null)
                {
                    continue;
                }

                ids.Add(entity.EntityId);
                AfterGoodsAdded(entity, false);
            }

            return ids;
        }

        /// <summary>
        /// Ids of the goods standing on the area's blocks, each once.
        /// </summary>
        private List<ulong> GetAreaGoods(Area area)
        {
            var result = new List<ulong>();
            var blocks = _blockModule.GetAreaBlocks(area.Id);
            if (blocks == null)
            {
                return result;
            }

            foreach (var block in blocks)
            {
                var id = GetGoodsByLocation(block.Coords);
                if (id != 0 && !result.Contains(id))
                {
                    result.Add(id);
                }
            }

            return result;
        }
    }
}
