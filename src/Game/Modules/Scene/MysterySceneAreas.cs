/*
 * Manages the fog areas of a mystery scene. After the base loader builds the areas from config,
 * server states are applied and the areas are split into center and outer lists, both sorted by
 * id. These two lists drive every later scan. Scene events (entering, a level change, a new NPC,
 * new goods) run a private unlock pass. That pass moves eligible Locked areas from the outer list
 * to Unactivated, creates their goods, and sends some of them straight on to Activated. Activation
 * requires the Unactivated state and a high enough scene level, and it is announced through the
 * game event dispatcher.
 */
using System.Collections.Generic;
using Clientproto;
using Game;
using Game.Core.Configs;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.FogConf;
using Game.Constant;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 神秘空间的区域管理
    /// </summary>
    public class MysterySceneAreas : SceneAreas
    {
        /// <summary>
        /// Supplies CurrentLevel, which every level-limit check in this class compares against
        /// LevelLimit.
        /// </summary>
        private readonly SceneModule _sceneModule;
        /// <summary>
        /// Its state for an area's UnlockNpc decides whether a freshly unlocked outer area is
        /// activated at once.
        /// </summary>
        private readonly PhotoAlbumModule _photoAlbumModule;

        /// <summary>
        /// Holds every area whose type is not Center, sorted by ascending Id. The same Area objects
        /// live in Areas, so a state change is seen through both.
        /// </summary>
        private readonly List<Area> _outerAreas = new List<Area>();
        /// <summary>
        /// Holds the Center-type areas, sorted by ascending Id.
        /// </summary>
        private readonly List<Area> _centerAreas = new List<Area>();

        /// <summary>
        /// Both modules are looked up once here and kept for the life of the object.
        /// </summary>
        public MysterySceneAreas()
        {
            var moduleManager = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager();
            _sceneModule = moduleManager.GetModule<SceneModule>();
            _photoAlbumModule = moduleManager.GetModule<PhotoAlbumModule>();
        }

        /// <summary>
        /// Ascending Id order is the order that every unlock and level scan below walks.
        /// </summary>
        private static int AreaComparer(Area area1, Area area2)
        {
            return area1.Id.CompareTo(area2.Id);
        }

        /// <summary>
        /// RemoveAllAreas must run before loading again. Otherwise the base loader's Dictionary.Add
        /// throws on repeated ids, and the two lists would keep their old entries.
        /// </summary>
        public override void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data)
        {
            LoadAreas(sceneId);
            foreach (var areaData in data)
            {
                // Server entries whose id is not in this scene's config are ignored. Areas with no
                // server entry keep whatever state the Area constructor gave them.
                if (Areas.TryGetValue(areaData.Id, out var area))
                {
                    // The numeric server state is cast straight to AreaState with no range check.
                    area.State = (AreaState)areaData.State;
                }
            }

            // The split runs after the server states are applied, so both lists start with the
            // loaded states.
            foreach (var area in Areas.Values)
            {
                if (area.AreaType == AreaType.Center)
                {
                    _centerAreas.Add(area);
                }
                else
                {
                    _outerAreas.Add(area);
                }
            }

            _outerAreas.Sort(AreaComparer);
            _centerAreas.Sort(AreaComparer);
        }

        /// <summary>
        /// Clears the dictionary together with the center and outer lists.
        /// </summary>
        public override void RemoveAllAreas() { Areas.Clear(); _centerAreas.Clear(); _outerAreas.Clear(); }

        /// <summary>
        /// Center and Outer return the live internal lists. Any other type returns every area in
        /// dictionary order.
        /// </summary>
        public override IEnumerable<Area> GetAreas(AreaType areaType)
        {
            if (areaType == AreaType.Center)
            {
                return _centerAreas;
            }
            if (areaType == AreaType.Outer)
            {
                return _outerAreas;
            }
            return Areas.Values;
        }

        /// <summary>
        /// Only the outer list is searched. A center area, an unknown id, or an area that is no
        /// longer Locked all give false.
        /// </summary>
        public override bool IsAboutToUnlockArea(int areaId)
        {
            foreach (var area in _outerAreas)
            {
                if (area.State != AreaState.Locked)
                {
                    continue;
                }
                if (area.Id == areaId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the first area, in the given order, that has no PayId (0 or less) and is not
        /// Unactivated. This can be a Locked or an Activated area. Returns null if none qualifies.
        /// </summary>
        private Area GetNextUnlockAreaInternal(IEnumerable<Area> areas)
        {
            foreach (var area in areas)
            {
                if (area.PayId > 0 || area.State == AreaState.Unactivated)
                {
                    continue;
                }
                return area;
            }
            return null;
        }

        /// <summary>
        /// Area types other than Center and Outer give null.
        /// </summary>
        public override Area GetNextUnlockArea(AreaType areaType)
        {
            if (areaType == AreaType.Center)
            {
                return GetNextUnlockAreaInternal(_centerAreas);
            }
            if (areaType == AreaType.Outer)
            {
                return GetNextUnlockAreaInternal(_outerAreas);
            }
            return null;
        }

        public override void OnSceneKeyChange() { }

        /// <summary>
        /// The free pass runs before the paid pass. Paid areas are only unlocked from here.
        /// </summary>
        public override void OnAfterEnterScene()
        {
            TryUnlockedArea(false);
            TryUnlockedArea(true);
        }

        /// <summary>
        /// Only free areas are re-checked when the level changes.
        /// </summary>
        public override void OnSceneLevelChange() { TryUnlockedArea(false); }

        /// <summary>
        /// Only free areas are re-checked when an NPC is added.
        /// </summary>
        public override void OnNpcAdd() { TryUnlockedArea(false); }

        /// <summary>
        /// Only the first outer-list area, by id, whose UnlockNpc equals goodsId and whose
        /// LevelLimit is at most the current level is handled.
        /// </summary>
        public override void OnNewGoods(int goodsId)
        {
            foreach (var area in _outerAreas)
            {
                if (area.UnlockNpc != goodsId || area.LevelLimit > _sceneModule.CurrentLevel)
                {
                    continue;
                }

                // The result is ignored, so SceneRemoveFog is dispatched even when the area was
                // not Unactivated and nothing was activated.
                ActiveAreaInternal(area.Id, out _);
                Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneRemoveFog, area.Id);
                break;
            }
        }

        public override void OnAddGoods(int goodsId) { }

        /// <summary>
        /// Collects the Locked free areas in id order and stops at the first free area above the
        /// current level. For example, at level 3 with free areas 1 (limit 1, Locked), 2 (limit 4)
        /// and 3 (limit 2, Locked), only area 1 is returned.
        /// </summary>
        private IEnumerable<Area> GetNextCanActiveAreas()
        {
            var currentLevel = _sceneModule.CurrentLevel;
            var areas = new List<Area>();
            foreach (var area in _outerAreas)
            {
                // 跳过付费解锁的区域
                if (area.PayId > 0)
                {
                    continue;
                }
                // 小于要求解锁的等级就不看下去了
                if (area.LevelLimit > currentLevel)
                {
                    // The scan stops here rather than skipping, so later areas are not examined
                    // even if their own limit is lower.
                    break;
                }

                // 未解锁的区域
                if (area.State == AreaState.Locked)
                {
                    areas.Add(area);
                }
            }
            return areas;
        }

        /// <summary>
        /// This is the paid counterpart. Free areas are skipped without ending the scan, so only a
        /// paid area above the current level stops it.
        /// </summary>
        private IEnumerable<Area> GetCanActiveBuyAreas()
        {
            var currentLevel = _sceneModule.CurrentLevel;
            var areas = new List<Area>();
            foreach (var area in _outerAreas)
            {
                if (area.PayId <= 0)
                {
                    continue;
                }
                // 小于要求解锁的等级就不看下去了
                if (area.LevelLimit > currentLevel)
                {
                    break;
                }

                // 未解锁的区域
                if (area.State == AreaState.Locked)
                {
                    areas.Add(area);
                }
            }
            return areas;
        }

        /// <summary>
        /// The guards run in order: the id must exist, the area must be Unactivated, and its
        /// LevelLimit must be at most the current level. If any guard fails, it returns false with
        /// nothing changed. For example, a Locked area returns false.
        /// </summary>
        private bool ActiveAreaInternal(int areaId, out Area area)
        {
            if (!Areas.TryGetValue(areaId, out area))
            {
                return false;
            }
            if (area.State != AreaState.Unactivated)
            {
                return false;
            }

            if (area.LevelLimit > _sceneModule.CurrentLevel)
            {
                return false;
            }

            // The state is set to Activated before the area's goods are activated.
            area.State = AreaState.Activated;
            GoodsModule.ActivateGoodsByArea(area, false);

            return true;
        }

        /// <summary>
        /// Events go out only on success, FogUpdate first and then AreaActivated carrying the area.
        /// </summary>
        public override bool ActiveArea(int areaId)
        {
            if (!ActiveAreaInternal(areaId, out var area))
            {
                return false;
            }

            var gameEventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            gameEventDispatcher.DispatchEvent(EventIdDef.FogUpdate);
            gameEventDispatcher.DispatchEvent(EventIdDef.AreaActivated, area);
            return true;
        }

        /// <summary>
        /// 用于解决客户端bug，已初始化的玩家解锁了主区域，重新登陆后应该可以继续解锁
        /// </summary>
        /// <param name="areas"></param>
        public override bool SceneAlreadyInitialized(out List<Area> areas)
        {
            var result = true;
            areas = new List<Area>();
            // A center area is collected when it is still Locked but has no level limit and no
            // unlock NPC. The result is false if at least one is found; otherwise it is true and
            // the list is empty.
            foreach (var area in _centerAreas)
            {
                if (area.State != AreaState.Locked || area.LevelLimit != 0 || area.UnlockNpc != 0)
                {
                    continue;
                }
                areas.Add(area);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// isBuy selects the paid candidates instead of the free ones. Each candidate still Locked
        /// is unlocked and announced, and may then be activated immediately.
        /// </summary>
        private void TryUnlockedArea(bool isBuy)
        {
            IEnumerable<Area> areas;
            if (!isBuy)
            {
                areas = GetNextCanActiveAreas();
            }
            else
            {
                areas = GetCanActiveBuyAreas();
            }

            if (areas == null)
            {
                return;
            }

            var gameEventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            var flag = false;
            foreach (var area in areas)
            {
                // Candidates were Locked when the list was built. This check skips any whose state
                // has changed since.
                if (area.State != AreaState.Locked)
                {
                    continue;
                }
                // This must come before ActiveAreaInternal, which accepts only Unactivated areas.
                SetAreaUnactivated(area);
                flag = true;
                gameEventDispatcher.DispatchEvent(EventIdDef.AreaUnlocked, area);
                // An Outer-type area is activated only when the photo album state is 0 or 1. Other
                // outer-list types are activated only during the paid pass.
                if (area.AreaType == AreaType.Outer)
                {
                    // 提前算出state的目的是防止无物品情况下 自动激活状态不刷新
                    var npcState = _photoAlbumModule.TryGetState(area.UnlockNpc);
                    if (npcState == 0 || npcState == 1) // 未解锁或者刚解锁
                    {
                        ActiveAreaInternal(area.Id, out _);
                        // SceneRemoveFog is sent for each area that takes this path, whatever
                        // ActiveAreaInternal returned.
                        Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneRemoveFog, area.Id);
                    }
                }
                else if (isBuy)
                {
                    ActiveAreaInternal(area.Id, out _);
                    Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.SceneRemoveFog, area.Id);
                }
            }

            // FogUpdate is sent at most once per pass, and only when at least one area was
            // unlocked.
            if (!flag)
            {
                return;
            }

            // 自动激活区域适合在系列里所有区域都被解锁后统一进行
            gameEventDispatcher.DispatchEvent(EventIdDef.FogUpdate);
        }
    }
}
