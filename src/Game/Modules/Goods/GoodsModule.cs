using System;
using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Game.Core.Configs;
using Game.Scenes.Tiles;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using vFrame.Core.Events;
using XlsxConvert.Auto.GoodsConf;
using GameApp = Game.GameApp;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Goods
{
    /// <summary>
    /// The rules of the goods board: it owns the goods entities of every loaded scene and the cell
    /// map of each scene, loads them from the scene data on the scene's first load, places, moves,
    /// merges, drops and removes them, and runs their timers (building, felling, digging, crops,
    /// castles, exhibitions). Views are never touched directly: every change is announced through
    /// the game event dispatcher (GoodsViewAdd, GoodsViewRemove, SingleGoodsViewUpdate, ...), which
    /// the board scene turns into view work. The state is saved by the SetData snapshot, which reads
    /// GetAllGoods and exports each entity.
    /// </summary>
    public partial class GoodsModule : ModuleBase
    {
        /// <summary>
        /// How a removed entity's view goes away: not at all (the view plays its own disappear
        /// animation), at once, with the remove animation, or flying into a merge target.
        /// </summary>
        private enum ViewRemoveMode
        {
            None,
            Direct,
            Animated,
            Merge
        }

        /// <summary>
        /// Delay in milliseconds before views of dropped goods appear, so the fly effect from the
        /// drop source lands first.
        /// </summary>
        private const int DropViewDelay = 500;

        private GoodsMap _goodsMap;

        /// <summary>
        /// Entity ids of each loaded scene, so a scene that is not current can still be dropped
        /// whole by RemoveSceneGoods.
        /// </summary>
        private readonly Dictionary<int, HashSet<ulong>> _sceneGoods = new Dictionary<int, HashSet<ulong>>();

        private SceneModule _sceneModule;
        private AreaModule _areaModule;
        private BlockModule _blockModule;

        protected override void OnActivate()
        {
            base.OnActivate();
            _sceneModule = GetModule<SceneModule>();
            _areaModule = GetModule<AreaModule>();
            _blockModule = GetModule<BlockModule>();
            _goodsMap = new GoodsMap();
        }

        protected override void OnDeactivate()
        {
            _goodsMap?.Clear();
            _sceneGoods.Clear();
            _dragLocations.Clear();
            _shovelDrops.Clear();
            base.OnDeactivate();
        }

        #region 场景加载

        /// <summary>
        /// The goods of a scene come with the scene data of EnterSceneReq / GetSceneInfoReq. They
        /// are built on the scene's first load only, after the areas and blocks (priority 10), so
        /// each goods takes the state of the area under it. Later loads keep the goods in memory.
        /// </summary>
        [Event(EventIdDef.LoadScenePriority20)]
        public void OnLoadScene(IEvent e)
        {
            var ctx = e.GetContext() as LoadSceneContext;
            if (ctx == null || !ctx.FirstLoad || ctx.Data == null)
            {
                return;
            }

            LoadGoods(ctx.Data.SceneId, ctx.Data.ItemList);
        }

        private void LoadGoods(int sceneId, IEnumerable<Clientproto.Item> items)
        {
            if (_sceneGoods.ContainsKey(sceneId))
            {
                return;
            }

            _sceneGoods[sceneId] = new HashSet<ulong>();
            var entityManager = HotfixApp.Instance().GetEntityManager();
            foreach (var item in items)
            {
                if (item.PosList.Count <= 0)
                {
                    Logger.Warning(LogTagDef.Game, "Goods {0} index {1} has no position", item.Id, item.Index);
                    continue;
                }

                var context = new GoodsEntityContext(item);
                var config = GoodsUtils.GetGoodsConfig(context.GoodsId);
                if (config == null)
                {
                    Logger.Warning(LogTagDef.Game, "Goods {0} has no config", context.GoodsId);
                    continue;
                }

                var size = Math.Max(1, config.Size);
                if (_goodsMap.Contains(sceneId, context.Location, size))
                {
                    Logger.Warning(LogTagDef.Game, "Goods {0} at {1} overlaps another goods", context.GoodsId,
                        context.Location);
                    continue;
                }

                var entity = entityManager.CreateEntity<GoodsEntity>(context);
                if (entity == null)
                {
                    continue;
                }

                entity.State = GetLocationState(sceneId, entity.Location);
                _goodsMap.Add(sceneId, entity.Location, entity.EntityId, size);
                _sceneGoods[sceneId].Add(entity.EntityId);
                RegisterLoadedGoods(sceneId, entity, item);
            }
        }

        /// <summary>
        /// Loaded goods that other modules keep lists of: characters (heroes), castles and ad goods.
        /// </summary>
        private void RegisterLoadedGoods(int sceneId, GoodsEntity entity, Clientproto.Item item)
        {
            var goodsId = GetGoodsId(entity);
            switch (GetGoodsType(entity))
            {
                case GoodsTypeDef.Character:
                    if (sceneId == SceneDef.MainSceneId)
                    {
                        GetModule<HeroModule>()?.InitHeroEntityByServer(goodsId, item.Hero);
                        GetModule<NpcModule>()?.AddNewNpc(entity.EntityId, goodsId);
                    }
                    break;
                case GoodsTypeDef.Castle:
                    GetModule<Castle.CastleOperationModule>()?.AddCastleEntity(entity.EntityId);
                    break;
                case GoodsTypeDef.Advertise:
                    GetModule<Ad.AdGoodsModule>()?.CollectAdGoodsInfo(entity);
                    break;
            }
        }

        /// <summary>
        /// Goods take the state of the area of the block under them: an unactivated area gives
        /// unactivated goods, a locked one locked goods, anything else (or no block) normal goods.
        /// </summary>
        private GoodsState GetLocationState(int sceneId, Vector2Int location)
        {
            var block = _blockModule.GetBlock(sceneId, location);
            if (block == null)
            {
                return GoodsState.Normal;
            }

            var area = _areaModule.GetArea(sceneId, block.AreaId);
            if (area == null)
            {
                return GoodsState.Normal;
            }

            switch (area.State)
            {
                case AreaState.Unactivated:
                    return GoodsState.Unactivated;
                case AreaState.Locked:
                    return GoodsState.Locked;
                default:
                    return GoodsState.Normal;
            }
        }

        /// <summary>
        /// Drops every goods of a scene (an activity island left for another activity), its cell map
        /// and its entities.
        /// </summary>
        public void RemoveSceneGoods(int sceneId)
        {
            if (_sceneGoods.TryGetValue(sceneId, out var ids))
            {
                var entityManager = HotfixApp.Instance().GetEntityManager();
                foreach (var id in ids)
                {
                    var entity = entityManager.GetEntity<GoodsEntity>(EntityType.Goods, id);
                    if (entity != null)
                    {
                        entityManager.DestroyEntity(entity);
                    }
                }

                _sceneGoods.Remove(sceneId);
            }

            _goodsMap.RemoveSceneMap(sceneId);
        }

        #endregion

        #region 查询

        /// <summary>
        /// Entity ids of the current scene's goods, one per goods whatever its size; empty when the
        /// scene has none. A copy, so callers may change the board while walking it.
        /// </summary>
        public List<ulong> GetAllGoods()
        {
            var ids = _goodsMap?.GetAllGoods();
            return ids == null ? new List<ulong>() : ids.ToList();
        }

        /// <summary>
        /// Entity id of the goods covering the cell of the current scene, 0 when it is empty.
        /// </summary>
        public ulong GetGoodsByLocation(Vector2Int location)
        {
            return _goodsMap.TryGetValue(location, out var entityId) ? entityId : 0;
        }

        /// <summary>
        /// All goods of the current scene with this config id.
        /// </summary>
        public List<GoodsEntity> FilterByGoodsId(int goodsId)
        {
            return GetAllGoodsEntities().Where(entity => GetGoodsId(entity) == goodsId).ToList();
        }

        /// <summary>
        /// The first goods of the current scene with this config id, preferring interactive ones;
        /// null when there is none.
        /// </summary>
        public GoodsEntity FilterGoodsEntityByGoodsId(int goodsId)
        {
            var list = FilterByGoodsId(goodsId);
            return list.FirstOrDefault(entity => entity.Interactive()) ?? list.FirstOrDefault();
        }

        /// <summary>
        /// The first goods of the current scene of this goods type (GoodsTypeDef), preferring
        /// interactive ones; null when there is none.
        /// </summary>
        public GoodsEntity FilterGoodsEntityByGoodsType(int goodsType)
        {
            var list = GetAllGoodsEntities().Where(entity => (int)GetGoodsType(entity) == goodsType).ToList();
            return list.FirstOrDefault(entity => entity.Interactive()) ?? list.FirstOrDefault();
        }

        /// <summary>
        /// Config id of an interactive goods of this goods type on the board, 0 when there is none.
        /// </summary>
        public int CheckAndGetGoodsIdByType(int goodsType)
        {
            var entity = GetAllGoodsEntities()
                .FirstOrDefault(e => (int)GetGoodsType(e) == goodsType && e.Interactive());
            return entity == null ? 0 : GetGoodsId(entity);
        }

        /// <summary>
        /// The art goods (exhibition activity goods) of the current scene that can be maintained.
        /// </summary>
        public List<GoodsEntity> FilterAllArtGoods()
        {
            return GetAllGoodsEntities()
                .Where(entity => GetGoodsType(entity) == GoodsTypeDef.ExhibitionActiveGoods && entity.Interactive())
                .ToList();
        }

        /// <summary>
        /// Goods whose build has started (a building, a mineral building, a foundation, an ad goods).
        /// </summary>
        public List<GoodsEntity> FilterBuildingEntity()
        {
            return GetAllGoodsEntities()
                .Where(entity => IsBuildType(entity) && GetWorkStartTime(entity) > 0)
                .ToList();
        }

        /// <summary>
        /// The building still under way that finishes first, 0 when nothing is being built.
        /// </summary>
        public ulong FilterBuildingTimeLeastEntity()
        {
            var now = GetServerStamp();
            GoodsEntity least = null;
            long leastLeft = long.MaxValue;
            foreach (var entity in FilterBuildingEntity())
            {
                var left = GetWorkStartTime(entity) + GetWorkTime(entity) - now;
                if (left <= 0 || left >= leastLeft)
                {
                    continue;
                }

                least = entity;
                leastLeft = left;
            }

            return least?.EntityId ?? 0;
        }

        /// <summary>
        /// The largest craftsman time left among the craftsmen on the board, 0 without craftsmen.
        /// </summary>
        public int GetCraftsmenMaxTimes()
        {
            var max = 0;
            foreach (var entity in GetAllGoodsEntities())
            {
                if (GetGoodsType(entity) != GoodsTypeDef.Craftsman || !entity.Interactive())
                {
                    continue;
                }

                max = Math.Max(max, entity.GetIntProperty(GoodsProperty.CRAFTSMEN_TIME, 0));
            }

            return max;
        }

        #endregion

        #region 空间

        /// <summary>
        /// Whether a goods of this size may stand with its origin at location: every cell must be an
        /// open, unbanned block, free or held by the goods itself (entityId, 0 for a new goods).
        /// </summary>
        public bool PlaceableCheck(Vector2Int location, int size, ulong entityId)
        {
            return IsPlaceable(location, size, entityId, null);
        }

        /// <summary>
        /// The nearest free cell to a position in the goods layer.
        /// </summary>
        public bool FindNearBySpace(Vector2 localPosition, out Vector2Int location)
        {
            return FindNearBySpace(TilesUtils.PositionToTileLocation(localPosition), out location);
        }

        /// <summary>
        /// The nearest free cells to a position in the goods layer, all or nothing.
        /// </summary>
        public bool FindNearBySpace(Vector2 localPosition, int count, out List<Vector2Int> locations)
        {
            return FindNearBySpace(TilesUtils.PositionToTileLocation(localPosition), count, out locations);
        }

        /// <summary>
        /// The nearest free cell to a cell (the cell itself when free); false when the board is full.
        /// </summary>
        public bool FindNearBySpace(Vector2Int origin, out Vector2Int location)
        {
            var found = FindNearestSpaces(origin, 1, 1, new HashSet<Vector2Int>());
            location = found.Count > 0 ? found[0] : origin;
            return found.Count > 0;
        }

        /// <summary>
        /// The count nearest free cells to a cell; false, with nothing reserved, when there are not
        /// that many.
        /// </summary>
        public bool FindNearBySpace(Vector2Int origin, int count, out List<Vector2Int> locations)
        {
            locations = FindNearestSpaces(origin, 1, count, new HashSet<Vector2Int>());
            return locations.Count >= count;
        }

        /// <summary>
        /// Any free place for a goods of this size, scanning the board row by row.
        /// </summary>
        public bool FindEmptySpace(int size, out Vector2Int location)
        {
            var found = FindEmptySpaces(size, 1);
            location = found.Count > 0 ? found[0] : Vector2Int.zero;
            return found.Count > 0;
        }

        /// <summary>
        /// count places, not overlapping one another, for goods of this size.
        /// </summary>
        public bool FindEmptySpace(int size, int count, out List<Vector2Int> locations)
        {
            locations = FindEmptySpaces(size, count);
            return locations.Count >= count;
        }

        private List<Vector2Int> FindEmptySpaces(int size, int count)
        {
            var result = new List<Vector2Int>();
            var reserved = new HashSet<Vector2Int>();
            size = Math.Max(1, size);
            var blocks = _blockModule.GetBlocks();
            if (blocks == null || count <= 0)
            {
                return result;
            }

            var cells = blocks.Select(block => block.Coords)
                .OrderBy(cell => cell.y).ThenBy(cell => cell.x).ToList();
            foreach (var cell in cells)
            {
                if (!IsPlaceable(cell, size, 0, reserved))
                {
                    continue;
                }

                result.Add(cell);
                Reserve(reserved, cell, size);
                if (result.Count >= count)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Free places for goods of this size ordered by distance from origin (then row, then
        /// column), skipping reserved cells and reserving the ones it returns.
        /// </summary>
        private List<Vector2Int> FindNearestSpaces(Vector2Int origin, int size, int count,
            HashSet<Vector2Int> reserved)
        {
            var result = new List<Vector2Int>();
            size = Math.Max(1, size);
            var blocks = _blockModule.GetBlocks();
            if (blocks == null || count <= 0)
            {
                return result;
            }

            var cells = blocks.Select(block => block.Coords)
                .OrderBy(cell => (cell - origin).sqrMagnitude)
                .ThenBy(cell => cell.y).ThenBy(cell => cell.x).ToList();
            foreach (var cell in cells)
            {
                if (!IsPlaceable(cell, size, 0, reserved))
                {
                    continue;
                }

                result.Add(cell);
                Reserve(reserved, cell, size);
                if (result.Count >= count)
                {
                    break;
                }
            }

            return result;
        }

        private bool IsPlaceable(Vector2Int location, int size, ulong entityId, HashSet<Vector2Int> reserved)
        {
            size = Math.Max(1, size);
            for (var x = 0; x < size; x++)
            {
                for (var y = 0; y < size; y++)
                {
                    var cell = location + new Vector2Int(x, y);
                    if (!_blockModule.CanPlace(cell))
                    {
                        return false;
                    }

                    if (reserved != null && reserved.Contains(cell))
                    {
                        return false;
                    }

                    if (_goodsMap.TryGetValue(cell, out var occupant) && occupant != entityId)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static void Reserve(HashSet<Vector2Int> reserved, Vector2Int location, int size)
        {
            for (var x = 0; x < size; x++)
            {
                for (var y = 0; y < size; y++)
                {
                    reserved.Add(location + new Vector2Int(x, y));
                }
            }
        }

        #endregion

        #region 添加

        /// <summary>
        /// Places a new goods of the current scene and shows it: with its appear animation, or (for
        /// goods that fly in) without, after delay milliseconds. triggerCheck announces it as a new
        /// goods (GoodsAdd), which triggers, the album and the areas listen for. Returns the entity
        /// id, 0 when the goods has no config.
        /// </summary>
        public ulong AddSingleGoods(int goodsId, Vector2Int location, bool playAppearAnim = true, int delay = 0,
            bool triggerCheck = true)
        {
            var entity = CreateGoods(goodsId, location);
            if (entity == null)
            {
                return 0;
            }

            Dispatch(EventIdDef.GoodsViewAdd,
                new GoodsViewAddContext(delay, new[] { entity.EntityId }, playAppearAnim));
            AfterGoodsAdded(entity, triggerCheck);
            return entity.EntityId;
        }

        /// <summary>
        /// Places a new goods without a view; the caller shows it later (the guide's add-goods
        /// animation sends GoodsViewAdd itself).
        /// </summary>
        public ulong AddSingleGoodsButNoView(int goodsId, Vector2Int location)
        {
            var entity = CreateGoods(goodsId, location);
            if (entity == null)
            {
                return 0;
            }

            AfterGoodsAdded(entity, true);
            return entity.EntityId;
        }

        /// <summary>
        /// Creates the entity of a goods of the current scene at location and puts it on the map.
        /// The state follows the area under it unless one is given. Null when the config is missing
        /// or the place is taken.
        /// </summary>
        private GoodsEntity CreateGoods(int goodsId, Vector2Int location, GoodsState? state = null)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            var config = GoodsUtils.GetGoodsConfig(goodsId);
            if (config == null)
            {
                Logger.Warning(LogTagDef.Game, "Add goods {0} failed: no config", goodsId);
                return null;
            }

            var size = Math.Max(1, config.Size);
            if (_goodsMap.Contains(sceneId, location, size))
            {
                Logger.Warning(LogTagDef.Game, "Add goods {0} failed: {1} is taken", goodsId, location);
                return null;
            }

            var entity = HotfixApp.Instance().GetEntityManager()
                .CreateEntity<GoodsEntity>(new GoodsEntityContext(goodsId, location));
            if (entity == null)
            {
                return null;
            }

            entity.State = state ?? GetLocationState(sceneId, location);
            _goodsMap.Add(sceneId, location, entity.EntityId, size);
            if (!_sceneGoods.TryGetValue(sceneId, out var ids))
            {
                ids = new HashSet<ulong>();
                _sceneGoods[sceneId] = ids;
            }

            ids.Add(entity.EntityId);
            return entity;
        }

        /// <summary>
        /// Tells the modules that keep lists of goods about a new one.
        /// </summary>
        private void AfterGoodsAdded(GoodsEntity entity, bool triggerCheck)
        {
            switch (GetGoodsType(entity))
            {
                case GoodsTypeDef.Castle:
                    GetModule<Castle.CastleOperationModule>()?.AddCastleEntity(entity.EntityId);
                    break;
                case GoodsTypeDef.Advertise:
                    GetModule<Ad.AdGoodsModule>()?.CollectAdGoodsInfo(entity);
                    break;
                case GoodsTypeDef.ExhibitionActiveGoods:
                    GetModule<MaintainModule>()?.OnNewGoodsEntityAdd();
                    break;
            }

            UpdateExhibitionLevels();

            if (triggerCheck)
            {
                Dispatch(EventIdDef.GoodsAdd, entity.EntityId);
            }
        }

        #endregion

        #region 删除

        /// <summary>
        /// Removes a goods. With playRemoveAnim the view plays its remove animation (after the
        /// shovel), otherwise it goes at once. A goods marked by the shovel leaves its remove drop.
        /// </summary>
        public void RemoveSingleGoods(ulong entityId, bool playRemoveAnim)
        {
            var entity = GetGoodsEntity(entityId);
            if (entity == null)
            {
                return;
            }

            var location = entity.Location;
            RemoveGoodsEntity(entity, playRemoveAnim ? ViewRemoveMode.Animated : ViewRemoveMode.Direct, location);
            if (_shovelDrops.TryGetValue(entityId, out var dieDrop))
            {
                _shovelDrops.Remove(entityId);
                var items = DropUtils.GetDropRewardItems(dieDrop);
                if (items.Count > 0)
                {
                    DropGoods(location, new GoodsDrop(items));
                }
            }
        }

        /// <summary>
        /// Removes a goods whose own view is already playing its disappear animation (a used
        /// unlimited-energy goods); with playRemoveAnim the remove animation is asked for as well.
        /// </summary>
        public void RemoveSingleGoods(GoodsEntity entity, bool playRemoveAnim)
        {
            if (entity == null)
            {
                return;
            }

            RemoveGoodsEntity(entity, playRemoveAnim ? ViewRemoveMode.Animated : ViewRemoveMode.None,
                entity.Location);
        }

        /// <summary>
        /// Removes every goods of the current scene with one of these config ids (GM command).
        /// </summary>
        public void RemoveGoods(List<int> goodsIds)
        {
            if (goodsIds == null || goodsIds.Count <= 0)
            {
                return;
            }

            foreach (var entity in GetAllGoodsEntities().ToList())
            {
                if (goodsIds.Contains(GetGoodsId(entity)))
                {
                    RemoveGoodsEntity(entity, ViewRemoveMode.Direct, entity.Location);
                }
            }
        }

        /// <summary>
        /// Takes a goods off the map and out of the entity manager, frees its worker, tells the
        /// maintain module and asks the view to go.
        /// </summary>
        private void RemoveGoodsEntity(GoodsEntity entity, ViewRemoveMode mode, Vector2Int target)
        {
            var entityId = entity.EntityId;
            if (IsOnBoard(entity))
            {
                _goodsMap.Remove(entity.Location, GetSize(entity));
            }

            foreach (var ids in _sceneGoods.Values)
            {
                ids.Remove(entityId);
            }

            ReleaseWorker(entity);
            switch (mode)
            {
                case ViewRemoveMode.Direct:
                    Dispatch(EventIdDef.GoodsViewDirectRemove, new GoodsViewRemoveContext(target, new[] { entityId }));
                    break;
                case ViewRemoveMode.Animated:
                    Dispatch(EventIdDef.GoodsViewRemove, new GoodsViewRemoveContext(target, new[] { entityId }));
                    break;
                case ViewRemoveMode.Merge:
                    Dispatch(EventIdDef.GoodsViewMergeRemove, new GoodsViewRemoveContext(target, new[] { entityId }));
                    break;
            }

            var entityManager = HotfixApp.Instance().GetEntityManager();
            if (entityManager.GetEntity(EntityType.Goods, entityId) != null)
            {
                entityManager.DestroyEntity(entity);
            }

            GetModule<MaintainModule>()?.OnGoodsEntityRemoved(new List<ulong> { entityId });
        }

        /// <summary>
        /// Replaces a goods by another at the same place (a finished building, an exhausted tree),
        /// in the same state. Returns the new goods, null when it could not be placed.
        /// </summary>
        private GoodsEntity ReplaceGoods(GoodsEntity entity, int newGoodsId, bool playAppearAnim)
        {
            var location = entity.Location;
            var state = entity.State;
            RemoveGoodsEntity(entity, ViewRemoveMode.Direct, location);
            if (newGoodsId <= 0)
            {
                return null;
            }

            var newEntity = CreateGoods(newGoodsId, location, state);
            if (newEntity == null)
            {
                // The new goods may be larger than the old one; it then goes to the nearest place.
                var size = Math.Max(1, GoodsUtils.GetGoodsConfig(newGoodsId)?.Size ?? 1);
                var spaces = FindNearestSpaces(location, size, 1, new HashSet<Vector2Int>());
                if (spaces.Count <= 0)
                {
                    return null;
                }

                newEntity = CreateGoods(newGoodsId, spaces[0], state);
                if (newEntity == null)
                {
                    return null;
                }
            }

            Dispatch(EventIdDef.GoodsViewAdd,
                new GoodsViewAddContext(0, new[] { newEntity.EntityId }, playAppearAnim));
            AfterGoodsAdded(newEntity, true);
            return newEntity;
        }

        #endregion

        #region 铲除与出售

        /// <summary>
        /// Remove drop of the goods the shovel is working on, dropped when the goods goes.
        /// </summary>
        private readonly Dictionary<ulong, int> _shovelDrops = new Dictionary<ulong, int>();

        /// <summary>
        /// The goods at the cell that the shovel may remove, 0 when there is none.
        /// </summary>
        public ulong RemoveCheck(Vector2Int location)
        {
            var entity = GetGoodsEntity(GetGoodsByLocation(location));
            if (entity == null || !entity.Interactive() || !entity.Removable())
            {
                return 0;
            }

            return entity.EntityId;
        }

        /// <summary>
        /// The goods at the cell that may be sold, 0 when there is none.
        /// </summary>
        public ulong SellCheck(Vector2Int location)
        {
            var entity = GetGoodsEntity(GetGoodsByLocation(location));
            if (entity == null || !entity.Interactive() || !entity.CanSell())
            {
                return 0;
            }

            return entity.EntityId;
        }

        /// <summary>
        /// Starts the shovel on a goods: its remove cost in stamina is spent, and the board plays the
        /// shovel and then removes the goods (ShovelGoodsRemove). False when stamina is short.
        /// </summary>
        public bool ShovelRemoveGoods(ulong entityId)
        {
            var entity = GetGoodsEntity(entityId);
            if (entity == null || !entity.Removable())
            {
                return false;
            }

            var cost = entity.GetIntProperty(GoodsProperty.DIE_ENERGY, 0);
            if (cost > 0 && !_sceneModule.SubtractionResources(ResourceType.Power, cost))
            {
                Logger.Info(LogTagDef.Game, "Shovel goods {0} needs {1} power", entityId, cost);
                return false;
            }

            var dieDrop = entity.GetIntProperty(GoodsProperty.DIE_DROP, 0);
            if (dieDrop > 0)
            {
                _shovelDrops[entityId] = dieDrop;
            }

            Dispatch(EventIdDef.ShovelGoodsRemove, entityId);
            return true;
        }

        /// <summary>
        /// Sells a goods: its exchange reward (resources) is paid, its exchange drop falls around it,
        /// and it is removed with the remove animation.
        /// </summary>
        public void SellGoods(ulong entityId)
        {
            var entity = GetGoodsEntity(entityId);
            if (entity == null || !entity.CanSell())
            {
                return;
            }

            var location = entity.Location;
            if (!string.IsNullOrEmpty(entity.ExchangeResourceRewards))
            {
                Common.Utils.RewardUtils.AddRewardsV3(entity.ExchangeResourceRewards, entityId);
            }

            var exchangeDrop = entity.ExchangeDropItems;
            RemoveGoodsEntity(entity, ViewRemoveMode.Animated, location);
            if (exchangeDrop != null && !exchangeDrop.IsEmpty())
            {
                DropGoods(location, exchangeDrop);
            }
        }

        #endregion

        #region 掉落

        /// <summary>
        /// Drops the queued goods onto the free cells nearest to location, each flying there from
        /// location. Placed goods leave the queue; true when none is left, false when the board ran
        /// out of space (the rest stay queued).
        /// </summary>
        public bool DropGoods(Vector2Int location, GoodsDrop drop)
        {
            return DropGoods(location, drop, null);
        }

        /// <summary>
        /// As DropGoods; the view of the source goods is refreshed afterwards so its drop bubble
        /// shows what is left.
        /// </summary>
        public bool DropGoods(Vector2Int location, GoodsDrop drop, GoodsEntity baseEntity)
        {
            if (drop == null || drop.IsEmpty())
            {
                return true;
            }

            var reserved = new HashSet<Vector2Int>();
            var placed = new List<(int goodsId, Vector2Int target)>();
            var count = drop.GetDropCount();
            for (var i = 0; i < count; i++)
            {
                var goodsId = drop.GetDropItemByIndex(i).GoodsId;
                var size = Math.Max(1, GoodsUtils.GetGoodsConfig(goodsId)?.Size ?? 1);
                var spaces = FindNearestSpaces(location, size, 1, reserved);
                if (spaces.Count <= 0)
                {
                    break;
                }

                placed.Add((goodsId, spaces[0]));
            }

            var entities = new List<GoodsEntity>();
            foreach (var (goodsId, target) in placed)
            {
                var entity = CreateGoods(goodsId, target);
                if (entity != null)
                {
                    entities.Add(entity);
                }
            }

            drop.Drop(placed.Count);
            if (entities.Count > 0)
            {
                Dispatch(EventIdDef.DropGoodsEffect, new DropGoodsContext(0, location,
                    entities.Select(GetGoodsId).ToList(), entities.Select(e => e.Location).ToList()));
                Dispatch(EventIdDef.GoodsViewAdd, new GoodsViewAddContext(DropViewDelay,
                    entities.Select(e => e.EntityId), false, true));
                foreach (var entity in entities)
                {
                    AfterGoodsAdded(entity, true);
                }
            }

            if (baseEntity != null && IsOnBoard(baseEntity))
            {
                Dispatch(EventIdDef.SingleGoodsViewUpdate, baseEntity.EntityId);
            }

            return drop.IsEmpty();
        }

        #endregion

        #region 工具

        private static void Dispatch(EventIdDef eventId, object context = null)
        {
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher()
                .DispatchEvent((int)eventId, context);
        }

        private static IConfigReader GetConfigReader()
        {
            return vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
        }

        private static long GetServerStamp()
        {
            return HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
        }

        private static GoodsEntity GetGoodsEntity(ulong entityId)
        {
            if (entityId == 0)
            {
                return null;
            }

            return HotfixApp.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityType.Goods, entityId);
        }

        private IEnumerable<GoodsEntity> GetAllGoodsEntities()
        {
            foreach (var id in GetAllGoods())
            {
                var entity = GetGoodsEntity(id);
                if (entity != null)
                {
                    yield return entity;
                }
            }
        }

        /// <summary>
        /// Whether the goods is on the current scene's map at its location.
        /// </summary>
        private bool IsOnBoard(GoodsEntity entity)
        {
            return _goodsMap.TryGetValue(entity.Location, out var id) && id == entity.EntityId;
        }

        private static int GetGoodsId(GoodsEntity entity)
        {
            return entity.GetIntProperty(GoodsProperty.ID, 0);
        }

        private static GoodsTypeDef GetGoodsType(GoodsEntity entity)
        {
            return (GoodsTypeDef)entity.GetIntProperty(GoodsProperty.GOODS_TYPE, 0);
        }

        private static int GetSize(GoodsEntity entity)
        {
            return Math.Max(1, entity.GetIntProperty(GoodsProperty.SIZE, 1));
        }

        private static GoodsConf_Goods_Record GetConfig(GoodsEntity entity)
        {
            return GoodsUtils.GetGoodsConfig(GetGoodsId(entity));
        }

        private static long GetWorkStartTime(GoodsEntity entity)
        {
            return entity.GetLongProperty(GoodsProperty.LAST_COUNTDOWN_START_TIME, 0);
        }

        private static int GetWorkTime(GoodsEntity entity)
        {
            return entity.GetIntProperty(GoodsProperty.COUNTDOWN_TIME, 0);
        }

        private static bool IsBuildType(GoodsEntity entity)
        {
            switch (GetGoodsType(entity))
            {
                case GoodsTypeDef.Build:
                case GoodsTypeDef.MineralResBuilding:
                case GoodsTypeDef.Foundation:
                case GoodsTypeDef.Advertise:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Frees the worker busy on a goods, if any.
        /// </summary>
        private void ReleaseWorker(GoodsEntity entity)
        {
            if (_sceneModule.CurrentScene == null)
            {
                return;
            }

            var busy = _sceneModule.CurrentScene.GetWorkers().Any(worker => worker.ItemIndex == entity.GoodsIndex);
            if (!busy)
            {
                return;
            }

            _sceneModule.WorkerCompleted(entity.GoodsIndex);
            Dispatch(EventIdDef.WorkerResourcesRefresh, entity.EntityId);
        }

        /// <summary>
        /// Pays the exp and coins a new goods is worth (merged, built) and shows them rising from it.
        /// Exp only counts on the main scenes (ids below 4), as in the effect context.
        /// </summary>
        private void GrantCreationRewards(IEnumerable<GoodsEntity> entities)
        {
            var sceneId = _sceneModule.CurrentSceneId;
            var eventContext = new ResourceAddEventContext(0);
            var any = false;
            foreach (var entity in entities)
            {
                var exp = entity.GetIntProperty(GoodsProperty.EXP, 0);
                var money = entity.GetIntProperty(GoodsProperty.MONEY, 0);
                if (exp <= 0 && money <= 0)
                {
                    continue;
                }

                if (exp > 0 && sceneId < 4 && _sceneModule.CurrentScene != null)
                {
                    _sceneModule.AddSceneResources(ResourceType.Exp, exp);
                }

                if (money > 0)
                {
                    GetModule<PlayerModule>()?.AddPlayerResources(ResourceType.Gold, money);
                }

                GoodsUtils.GetResourcesAddEffectContext(ref eventContext, entity.EntityId,
                    exp: sceneId < 4 ? exp : 0, gold: money);
                any = true;
            }

            if (any)
            {
                Dispatch(EventIdDef.ResourceAddEffect, eventContext);
            }
        }

        #endregion
    }
}
