/*
 * Caches one tile collection per loaded scene and answers tile queries for the scene that
 * SceneModule reports as current. A collection is created on a scene's first load from server
 * block data and kept until RemoveSceneBlock drops it. Alongside the tiles, the module keeps three
 * coordinate lists that are shared across scenes. The first holds coordinates where placing is
 * banned, and CanPlace consults it. The other two hold grids with changed layers and grids whose
 * goods view should be hidden; the module only stores these and answers whether a grid is in them.
 */
using System.Collections.Generic;
using Clientproto;
using Game.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using UnityEngine;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 场景地砖管理
    /// </summary>
    public class BlockModule : ModuleBase
    {
        /// <summary>
        /// RemoveSceneBlock never removes a scene whose id is below this value.
        /// </summary>
        private const int MinRemovableSceneId = 4;

        private readonly Dictionary<int, SceneBlocks> _sceneBlocks = new();

        /// <summary>
        /// Not tied to any scene: entries stay until ClearBanPlaceBlock, even across scene changes,
        /// and duplicates are kept.
        /// </summary>
        private readonly List<Vector2Int> _banPlaceBlocks = new();

        private SceneModule _sceneModule;

        private readonly List<Vector2Int> _needHideViewGoodsGrid = new List<Vector2Int>();

        protected override void OnActivate()
        {
            base.OnActivate();
            _sceneModule = GetModule<SceneModule>();
        }

        [Event(EventIdDef.LoadScenePriority10)]
        public void OnLoadScene(IEvent e)
        {
            var ctx = e.GetContext() as LoadSceneContext;
            // Only the first load of a scene builds its tiles; later loads reuse the cached
            // collection.
            if (!ctx!.FirstLoad)
            {
                return;
            }

            var sceneData = ctx.Data;
            LoadBlocks(sceneData.SceneId, sceneData.BlockList);
        }

        private void LoadBlocks(int sceneId, IEnumerable<Clientproto.Block> data)
        {
            // An existing entry is kept as it is, so newer server blocks for that scene are
            // ignored until the entry is removed.
            if (_sceneBlocks.ContainsKey(sceneId))
            {
                return;
            }

            var sceneBlocks = new SceneBlocks();
            sceneBlocks.LoadBlocks(data);
            _sceneBlocks.Add(sceneId, sceneBlocks);
        }

        private SceneBlocks TryGetSceneBlocks()
        {
            var sceneId = _sceneModule.CurrentSceneId;
            return _sceneBlocks.TryGetValue(sceneId, out var sceneBlocks) ? sceneBlocks : null;
        }

        private SceneBlocks TryGetSceneBlocks(int sceneId)
        {
            return _sceneBlocks.TryGetValue(sceneId, out var sceneBlocks) ? sceneBlocks : null;
        }

        /// <summary>
        /// 指定区域的地砖
        /// </summary>
        /// <param name="areaId">区域Id</param>
        public IEnumerable<Block> GetAreaBlocks(int areaId)
        {
            return TryGetSceneBlocks()?.GetAreaBlocks(areaId);
        }

        /// <summary>
        /// 指定区域的地砖
        /// </summary>
        /// <param name="sceneId">场景Id</param>
        /// <param name="areaId">区域Id</param>
        public IEnumerable<Block> GetAreaBlocks(int sceneId, int areaId)
        {
            return TryGetSceneBlocks(sceneId)?.GetAreaBlocks(areaId);
        }

        public void RemoveAllBlocks()
        {
            // Clears only the tiles of the current scene; other cached scenes keep theirs.
            TryGetSceneBlocks()?.RemoveAllBlocks();
        }

        /// <summary>
        /// 指定坐标的地砖
        /// </summary>
        /// <param name="location">坐标</param>
        public Block GetBlock(Vector2Int location)
        {
            return TryGetSceneBlocks()?.GetBlock(location);
        }

        /// <summary>
        /// 指定坐标的地砖
        /// </summary>
        /// <param name="sceneId">场景Id</param>
        /// <param name="location">坐标</param>
        public Block GetBlock(int sceneId, Vector2Int location)
        {
            return TryGetSceneBlocks(sceneId)?.GetBlock(location);
        }

        public IEnumerable<Block> GetBlocks()
        {
            return TryGetSceneBlocks()?.GetBlocks();
        }

        /// <summary>
        /// 地砖是否可放置物品
        /// </summary>
        /// <param name="location">坐标</param>
        public bool CanPlace(Vector2Int location)
        {
            var sceneBlocks = TryGetSceneBlocks();
            // A tile must exist in the current scene, be Open, and not be on the ban list. If the
            // current scene has no tiles loaded, the result is always false.
            return sceneBlocks != null && sceneBlocks.CanPlace(location) && !IsBanPlaceBlock(location);
        }

        public void RemoveSceneBlock(int sceneId)
        {
            if (sceneId < MinRemovableSceneId)
            {
                return;
            }

            _sceneBlocks.Remove(sceneId);
        }

        public void AddBanPlaceBlock(Vector2Int vector2Int)
        {
            _banPlaceBlocks.Add(vector2Int);
        }

        public void ClearBanPlaceBlock()
        {
            _banPlaceBlocks.Clear();
        }

        private bool IsBanPlaceBlock(Vector2Int location)
        {
            // A linear search, so the cost grows with the length of the ban list.
            foreach (var go in _banPlaceBlocks)
            {
                if (location == go)
                {
                    return true;
                }
            }

            return false;
        }

        private List<Vector2Int> _layerControllerGrids;
        public void AddLayerChangedGrids(List<Vector2Int> grids)
        {
            // Stores the caller's list itself, not a copy. Later changes to that list show here,
            // and ClearLayerChangedGrid empties the caller's list too.
            _layerControllerGrids = grids;
        }

        public void ClearLayerChangedGrid()
        {
            _layerControllerGrids?.Clear();
        }

        public bool IsContainerLayerChangeGrid(Vector2Int location)
        {
            // Returns false when no list was given or the list is empty.
            if (_layerControllerGrids == null || _layerControllerGrids.Count <= 0)
            {
                return false;
            }

            foreach (var vector2Int in _layerControllerGrids)
            {
                if (vector2Int.x == location.x && vector2Int.y == location.y)
                {
                    return true;
                }
            }

            return false;
        }

        public void AddHideGoodsViewGrids(List<Vector2Int> grids)
        {
            // Copies the coordinates in, so duplicates accumulate.
            _needHideViewGoodsGrid.AddRange(grids);
        }

        public void ClearHideGoodsViewGrids(List<Vector2Int> grids)
        {
            // An empty hide list returns at once without reading grids.
            if (_needHideViewGoodsGrid == null || _needHideViewGoodsGrid.Count <= 0)
            {
                return;
            }

            foreach (var vector2Int in grids)
            {
                // List.Remove drops only the first match, so a grid added twice stays hidden until
                // it has been removed twice.
                _needHideViewGoodsGrid.Remove(vector2Int);
            }
        }

        public bool IsHideGoodsView(Vector2Int location)
        {
            if (_needHideViewGoodsGrid == null || _needHideViewGoodsGrid.Count <= 0)
            {
                return false;
            }

            foreach (var vector2Int in _needHideViewGoodsGrid)
            {
                if (vector2Int.x == location.x && vector2Int.y == location.y)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
