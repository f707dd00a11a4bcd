/*
 * Keeps one area collection per loaded scene and routes area queries and game signals to the
 * collection of the scene that SceneModule reports as current. A collection is created on the
 * first load of a scene, with the implementation chosen by scene id, and stays cached until it is
 * removed. On activation the module registers universal triggers for area unlocks, key resource
 * changes, clicks on unactivated areas and goods gains, and it removes them on deactivation. Scene
 * events for entering a scene, level changes and NPC additions are forwarded in the same way. Most
 * public queries return null or false when the current scene has no collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Clientproto;

using Cysharp.Threading.Tasks;
using Game.Core.Configs;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using Hotfix.Engine.Base.Components;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.Bubble;
using Hotfix.Game.UI.Task.DailyTask;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Object = System.Object;
using GameApp = Game.GameApp;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 场景区域解锁管理
    /// </summary>
    public class AreaModule : ModuleBase
    {
        private const int MainSceneId = 1;
        private const int MysterySceneId = 2;
        /// <summary>
        /// RemoveSceneArea never removes a scene whose id is below this value.
        /// </summary>
        private const int MinRemovableSceneId = 4;
        private const int AreaUnlockedEventId = 1045;
        private const int OpenKeyFindViewEventId = 1181;
        private const int OpenKeyProductionViewEventId = 1184;

        /// <summary>
        /// Keyed by scene id and filled only by LoadAreas, so a scene that was never loaded, or
        /// whose id was rejected, has no entry.
        /// </summary>
        private readonly Dictionary<int, ISceneAreas> _sceneAreas = new();

        private SceneModule _sceneModule;
        private GoodsModule _goodsModule;

        /// <summary>
        /// Holds the handles returned by AddTrigger so that UnregisterTriggers can remove exactly
        /// these triggers.
        /// </summary>
        private readonly List<IUniversalTrigger> _triggers = new();

        /// <summary>
        /// Area ids listed here skip the unlock event in OnAreaUnlocked. In OnClickUnactivatedArea
        /// they take the production-view branch instead of the find view.
        /// </summary>
        private Dictionary<int, bool> firstUnlockAreaIds = new Dictionary<int, bool>();

        protected override void OnActivate()
        {
            base.OnActivate();
            _sceneModule = GetModule<SceneModule>();
            _goodsModule = GetModule<GoodsModule>();
            // Indexer assignment keeps a second OnActivate without a fresh instance from failing
            // here.
            firstUnlockAreaIds[102] = true;
            firstUnlockAreaIds[103] = true;
            firstUnlockAreaIds[104] = true;
            firstUnlockAreaIds[105] = true;
            // Registration comes after the module references are set, because the handlers read
            // _sceneModule and _goodsModule.
            RegisterTriggers();
        }

        protected override void OnDeactivate()
        {
            UnregisterTriggers();
            base.OnDeactivate();
        }

        private void RegisterTriggers()
        {
            // The trigger module is found through the app's module manager here.
            // UnregisterTriggers finds it with GetModule instead and skips removal if that returns
            // null.
            var utm = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager()
                .GetModule<UniversalTriggerModule>();
            var trigger = utm.AddTrigger(TriggerTypeDef.UnlockAnyArea, UniversalTriggerArgs.Empty,
                new UTHFunctorAsync(OnAreaUnlocked, TriggerPriorityDef.SceneCameraMove));
            _triggers.Add(trigger);
            trigger = utm.AddTrigger(TriggerTypeDef.AddResource,
                new UTAAddResource(ResourceType.Key),
                new UTHFunctorAsync(OnSceneKeyChange, TriggerPriorityDef.SceneCameraMove));
            _triggers.Add(trigger);
            trigger = utm.AddTrigger(TriggerTypeDef.ClickUnactivatedArea,
                UniversalTriggerArgs.Empty,
                new UTHFunctorAsync(OnClickUnactivatedArea, TriggerPriorityDef.SceneCameraMove));
            _triggers.Add(trigger);
            // The goods triggers use synchronous handlers and an argument of 0. Their results are
            // type-checked in OnNewGoods and OnAddGoods.
            trigger = utm.AddTrigger(TriggerTypeDef.GetNewGoods,
                new UTAGetNewGoods(0),
                OnNewGoods);
            _triggers.Add(trigger);
            trigger = utm.AddTrigger(TriggerTypeDef.AddGoods,
                new UTAAddGoods(0),
                OnAddGoods);
            _triggers.Add(trigger);
        }

        private void UnregisterTriggers()
        {
            var utm = GetModule<UniversalTriggerModule>();
            if (utm == null) return;
            foreach (var trigger in _triggers)
            {
                utm.RemoveTrigger(trigger);
            }

            // Clearing the list lets a later RegisterTriggers start from empty.
            _triggers.Clear();
        }

        private UniTask OnAreaUnlocked(IUniversalTrigger trigger, CancellationToken token)
        {
            var result = trigger.GetResult<UTRUnlockAnyArea>();
            // The area is looked up in the current scene only, so an id from another scene gives
            // null and nothing is dispatched.
            var area = GetArea(result.AreaId);
            if (area == null) return UniTask.CompletedTask;
            if (firstUnlockAreaIds.ContainsKey(area.Id) == false)
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(AreaUnlockedEventId, area.Id);
            }
            return UniTask.CompletedTask;
        }
        private UniTask OnClickUnactivatedArea(IUniversalTrigger trigger, CancellationToken token)
        {
            var result = trigger.GetResult<UTRClickUnactivatedArea>();
            var area = GetArea(result.AreaId);
            if (area == null) return UniTask.CompletedTask;
            // Acts only when the area needs keys and the player holds fewer than required. An area
            // needing 3 keys with 1 held qualifies; an area needing 0 keys never does.
            if (area.Keys > 0 && _sceneModule.CurrentKey < area.Keys)
            {
                if (firstUnlockAreaIds.ContainsKey(area.Id) == false)
                {
                    List<int> list = new List<int>();
                    list.Add(9);
                    var findType = new DailyTaskFindType() { FindType = list };
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(OpenKeyFindViewEventId, findType);
                }
                else
                {
                    // Nothing is dispatched unless the lookup for goods type 9 yields a
                    // GoodsEntity.
                    if (_goodsModule.FilterGoodsEntityByGoodsType(9) is GoodsEntity)
                    {
                        var key = _goodsModule.FilterGoodsEntityByGoodsType(9) as GoodsEntity;
                        Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(OpenKeyProductionViewEventId, key);
                    }
                }
            }
            return UniTask.CompletedTask;
        }
        [Event(EventIdDef.LoadScenePriority10)]
        public void OnLoadScene(IEvent e)
        {
            var ctx = e.GetContext() as LoadSceneContext;
            // Only the first load of a scene builds its areas; later loads keep the cached
            // collection and its states.
            if (!ctx!.FirstLoad)
            {
                return;
            }

            var sceneData = ctx.Data;
            LoadAreas(sceneData.SceneId, sceneData.AreaList);
        }

        private void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data)
        {
            // A scene that is already cached is not rebuilt, so fresh server data for it is
            // ignored until RemoveSceneArea drops the entry.
            if (_sceneAreas.ContainsKey(sceneId))
            {
                return;
            }

            ISceneAreas sceneAreasImpl;
            switch (sceneId)
            {
                case MainSceneId:
                    sceneAreasImpl = new MainSceneAreas();
                    break;
                case MysterySceneId:
                    sceneAreasImpl = new MysterySceneAreas();
                    break;
                default:
                    // Ids other than the main and mystery scenes are accepted only when SceneDef
                    // marks them as activity scenes. Any other id logs a warning and stores
                    // nothing, so later lookups for it return null.
                    if (SceneDef.IsActivityScene(sceneId))
                    {
                        sceneAreasImpl = new ActivitySceneAreas();
                    }
                    else
                    {
                        Logger.Warning(LogTagDef.Game, "Invalid SceneId {0}", sceneId);
                        return;
                    }
                    break;
            }

            // The collection is filled before it is stored, so _sceneAreas never holds a
            // half-loaded collection.
            sceneAreasImpl.LoadAreas(sceneId, data);
            _sceneAreas[sceneId] = sceneAreasImpl;
        }

        public void RemoveAllAreas()
        {
            // Clears the areas of every cached scene but keeps the dictionary entries, so
            // LoadAreas still treats those scenes as loaded.
            foreach (var sceneAreas in _sceneAreas.Values)
            {
                sceneAreas.RemoveAllAreas();
            }
        }

        private ISceneAreas TryGetSceneAreas()
        {
            // Looks up SceneModule.CurrentSceneId on each call, so results follow the current
            // scene.
            var sceneId = _sceneModule.CurrentSceneId;
            return _sceneAreas.TryGetValue(sceneId, out var sceneAreas) ? sceneAreas : null;
        }

        private ISceneAreas TryGetSceneAreas(int sceneId)
        {
            return _sceneAreas.TryGetValue(sceneId, out var sceneAreas) ? sceneAreas : null;
        }

        /// <summary>
        /// 当前场景指定区域
        /// </summary>
        /// <param name="areaId">区域Id</param>
        public Area GetArea(int areaId)
        {
            return TryGetSceneAreas()?.GetArea(areaId);
        }

        /// <summary>
        /// 指定场景指定区域
        /// </summary>
        /// <param name="sceneId">场景Id</param>
        /// <param name="areaId">区域Id</param>
        public Area GetArea(int sceneId, int areaId)
        {
            return TryGetSceneAreas(sceneId)?.GetArea(areaId);
        }

        /// <summary>
        /// 当前场景指定类型区域
        /// </summary>
        /// <param name="areaType">区域类型</param>
        public IEnumerable<Area> GetAreas(AreaType areaType)
        {
            // Returns null, not an empty sequence, when the current scene has no collection.
            return TryGetSceneAreas()?.GetAreas(areaType);
        }

        /// <summary>
        /// 当前场景指定的区域是否将要解锁
        /// </summary>
        /// <param name="areaId">区域Id</param>
        public bool IsAboutToUnlockArea(int areaId)
        {
            var sceneAreas = TryGetSceneAreas();
            return sceneAreas != null && sceneAreas.IsAboutToUnlockArea(areaId);
        }

        private UniTask OnSceneKeyChange(IUniversalTrigger trigger, CancellationToken token)
        {
            // Key changes reach only the collection of the current scene.
            TryGetSceneAreas()?.OnSceneKeyChange();
            return UniTask.CompletedTask;
        }

        private void OnNewGoods(IUniversalTrigger trigger)
        {
            // Results of any other type are ignored.
            if ((trigger.GetResult() is not UTRGetNewGoods result)) return;
            var goodsId = result.GoodsId;
            TryGetSceneAreas()?.OnNewGoods(goodsId);
        }

        private void OnAddGoods(IUniversalTrigger trigger)
        {
            if ((trigger.GetResult() is not UTRAddGoods result)) return;
            var goodsId = result.GoodsId;
            TryGetSceneAreas()?.OnAddGoods(goodsId);
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnAfterEnterScene(IEvent e)
        {
            var context = e.GetContext();
            // The event context must be a boxed scene id; any other context is ignored.
            if (context is int sceneId)
            {
                TryGetSceneAreas(sceneId)?.OnAfterEnterScene();
            }
        }

        [Event(EventIdDef.SceneLevelChange)]
        public void OnSceneLevelChange(IEvent e)
        {
            TryGetSceneAreas()?.OnSceneLevelChange();
        }

        [Event(EventIdDef.NpcAdd)]
        public void OnNpcAdd(IEvent e)
        {
            TryGetSceneAreas()?.OnNpcAdd();
        }

        public bool ActiveArea(int areaId)
        {
            var sceneAreas = TryGetSceneAreas();
            return sceneAreas != null && sceneAreas.ActiveArea(areaId);
        }

        public bool SceneAlreadyInitialized(int sceneeId, out List<Area> areas)
        {
            // Reports true with areas set to null when the scene has no collection, so callers
            // must check areas for null before using it.
            var sceneAreas = TryGetSceneAreas(sceneeId);
            if (sceneAreas == null)
            {
                areas = null;
                return true;
            }

            return sceneAreas.SceneAlreadyInitialized(out areas);
        }

        /// <summary>
        /// 获取指定类型的下一个将要解锁的区域
        /// </summary>
        /// <param name="areaType">区域类型</param>
        /// <returns>下一个将要解锁的区域</returns>
        public Area GetNextUnlockArea(AreaType areaType)
        {
            return TryGetSceneAreas()?.GetNextUnlockArea(areaType);
        }

        /// <summary>
        /// 获取已经激活的区域中解锁等级最高的区域
        /// </summary>
        public Area GetActiveNewArea()
        {
            // Takes the list from GetUnactivatedAreas, sorts it by LevelLimit and then Id in
            // ascending order, and returns the last element. The highest limit wins, and ties go
            // to the larger Id: for limits 2, 5 and 5, with Ids 7 and 4 on the two fives, area 7
            // is returned.
            var list = TryGetSceneAreas()?.GetUnactivatedAreas();
            if (list == null || list.Count <= 0)
            {
                return null;
            }

            list.Sort((area1, area2) =>
            {
                if (area1.LevelLimit == area2.LevelLimit)
                {
                    return area1.Id.CompareTo(area2.Id);
                }
                else
                {
                    return area1.LevelLimit.CompareTo(area2.LevelLimit);
                }
            });
            return list[list.Count - 1];
        }

        public void RemoveSceneArea(int sceneId)
        {
            // Ids below 4, including the main and mystery scenes, stay cached. Only higher ids are
            // dropped, which lets their next first load rebuild them.
            if (sceneId < MinRemovableSceneId)
            {
                return;
            }

            _sceneAreas.Remove(sceneId);
        }
    }
}
