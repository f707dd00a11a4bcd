/*
 * Keeps one SceneGoodsMap per scene id, mapping grid cells to the entity id of the goods that
 * cover them. Add names its scene explicitly and creates that scene's map on first use. Remove,
 * Set, TryGetValue, GetAllGoods and the one-argument Contains act on whichever scene SceneModule
 * reports as current at the moment of the call. If the current scene has no map yet, writes are
 * skipped, lookups return false with an id of 0, and GetAllGoods returns null.
 */
using System.Collections.Generic;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Scene;
using UnityEngine;

namespace Hotfix.Game.Modules.Goods
{
    public class GoodsMap
    {
        private readonly SceneModule _sceneModule;

        /// <summary>
        /// Keyed by scene id; entries appear only through Add and leave only through RemoveSceneMap
        /// or Clear.
        /// </summary>
        private readonly Dictionary<int, SceneGoodsMap> _sceneGoodsMaps = new Dictionary<int, SceneGoodsMap>();

        public GoodsMap()
        {
            // The scene module is resolved once here, so the app's module manager must already
            // hold a SceneModule when a GoodsMap is constructed.
            var manager = Singleton<HotfixApp>.Instance().GetModuleManager();
            _sceneModule = manager.GetModule<SceneModule>();
        }

        public void Add(int sceneId, Vector2Int location, ulong entityId, int size)
        {
            SceneGoodsMap sceneGoodsMap = null;
            if (!_sceneGoodsMaps.ContainsKey(sceneId))
            {
                sceneGoodsMap = new SceneGoodsMap();
                _sceneGoodsMaps.Add(sceneId, sceneGoodsMap);
            }
            else
            {
                sceneGoodsMap = _sceneGoodsMaps[sceneId];
            }

            sceneGoodsMap.Add(location, entityId, size);
        }

        /// <summary>
        /// Reads CurrentSceneId on every call, so the methods that use it follow scene switches
        /// without needing to be told.
        /// </summary>
        private SceneGoodsMap TryGetSceneGoodsMap()
        {
            int sceneId = _sceneModule.CurrentSceneId;
            if (!_sceneGoodsMaps.TryGetValue(sceneId, out var sceneGoodsMap))
            {
                return null;
            }

            return sceneGoodsMap;
        }

        private SceneGoodsMap TryGetSceneGoodsMap(int sceneId)
        {
            if (!_sceneGoodsMaps.TryGetValue(sceneId, out var sceneGoodsMap))
            {
                return null;
            }

            return sceneGoodsMap;
        }

        public void Remove(Vector2Int location, int size)
        {
            TryGetSceneGoodsMap()?.Remove(location, size);
        }

        public void Set(Vector2Int location, ulong entityId, int size)
        {
            TryGetSceneGoodsMap()?.Set(location, entityId, size);
        }

        public bool Contains(Vector2Int location, int size)
        {
            var sceneGoodsMap = TryGetSceneGoodsMap();
            return sceneGoodsMap != null && sceneGoodsMap.Contains(location, size);
        }

        public bool Contains(int sceneId, Vector2Int location, int size)
        {
            var sceneGoodsMap = TryGetSceneGoodsMap(sceneId);
            return sceneGoodsMap != null && sceneGoodsMap.Contains(location, size);
        }

        public bool TryGetValue(Vector2Int location, out ulong entityId)
        {
            var sceneGoodsMap = TryGetSceneGoodsMap();
            // Preset to 0 so the out value is defined even when there is no map and the
            // short-circuit skips the lookup.
            entityId = 0;
            return sceneGoodsMap != null && sceneGoodsMap.TryGetValue(location, out entityId);
        }

        public void Clear()
        {
            foreach (var map in _sceneGoodsMaps.Values)
            {
                map?.Clear();
            }

            _sceneGoodsMaps.Clear();
        }

        public IEnumerable<ulong> GetAllGoods()
        {
            return TryGetSceneGoodsMap()?.GetAllGoods();
        }

        /// <summary>
        /// Drops the scene's map without clearing it first; a later Add for the same scene id
        /// starts from an empty map.
        /// </summary>
        public void RemoveSceneMap(int sceneId)
        {
            _sceneGoodsMaps.Remove(sceneId);
        }
    }
}
