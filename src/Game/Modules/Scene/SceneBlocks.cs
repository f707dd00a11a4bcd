/*
 * Stores a scene's tiles twice, once by coordinate and once grouped by area. The store is filled
 * from server blocks and also, area by area on demand, from fog tile config records. An area with
 * no tiles yet is loaded from config the first time its tiles are asked for. Coordinate lookups
 * and CanPlace see only tiles that are already loaded.
 */
using Clientproto;
using Game.Core.Configs;
using System.Collections.Generic;
using UnityEngine;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.FogConf;
using GameApp = Game.GameApp;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 场景地砖集
    /// </summary>
    public class SceneBlocks
    {
        /// <summary>
        /// 地块坐标、地块
        /// </summary>
        private readonly Dictionary<Vector2Int, Block> _blocks = new Dictionary<Vector2Int, Block>();

        private readonly Dictionary<int, List<Block>> _areaBlocks = new Dictionary<int, List<Block>>();

        private readonly IConfigReader _configReader = Singleton<GameApp>.Instance().GetConfigReader();

        private void AddToAreaBlocks(Block block)
        {
            var key = block.AreaId;
            if (!_areaBlocks.TryGetValue(key, out var list))
            {
                list = new List<Block>();
                _areaBlocks[key] = list;
            }

            list.Add(block);
        }

        public void LoadBlocks(IEnumerable<Clientproto.Block> data)
        {
            foreach (var block in data)
            {
                var newBlock = new Block(block);
                // A later block at the same coordinate replaces the earlier one in the map, while
                // both stay in their area lists.
                _blocks[newBlock.Coords] = newBlock;
                AddToAreaBlocks(newBlock);
            }
        }

        private int LazyLoadBlocks(int areaId)
        {
            var count = 0;
            _configReader.TraverseRecords<FogConf_Tile_Record>(nameof(FogConf_Tile_Record.Area), areaId,
                record =>
                {
                    var block = new Block(record);
                    _blocks[block.Coords] = block;
                    AddToAreaBlocks(block);

                    count++;
                });

            return count;
        }

        public IEnumerable<Block> GetAreaBlocks(int areaId)
        {
            // Any server block in an area creates that area's list, so such an area is never
            // filled from config. If config has no tiles for the area either, no list is created,
            // the lookup returns null, and the config is read again on the next call.
            if (!_areaBlocks.ContainsKey(areaId))
            {
                // 按需加载游戏地块
                LazyLoadBlocks(areaId);
            }

            _areaBlocks.TryGetValue(areaId, out var blocks);
            return blocks;
        }

        public void RemoveAllBlocks()
        {
            // Both the coordinate map and the area lists are cleared, so GetAreaBlocks loads
            // again on demand.
            _blocks.Clear();
            _areaBlocks.Clear();
        }

        public Block GetBlock(Vector2Int location)
        {
            if (_blocks.TryGetValue(location, out var block))
            {
                return block;
            }

            return null;
        }

        public IEnumerable<Block> GetBlocks()
        {
            // Yields lazily, so changing the blocks while a caller is still iterating makes the
            // Dictionary throw.
            foreach (var entry in _blocks)
            {
                yield return entry.Value;
            }
        }


        public bool CanPlace(Vector2Int location)
        {
            if (_blocks.TryGetValue(location, out var block))
            {
                // Tiles that are not loaded yet count as not placeable.
                return block.State == BlockState.Open;
            }

            return false;
        }
    }
}
