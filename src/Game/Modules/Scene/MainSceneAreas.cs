/*
 * Manages the main scene's areas as a list ordered by LevelLimit and then Id, built on the server
 * states loaded into Areas. Areas move from Locked to Unactivated in batches that share one level
 * limit, once the player's level and any required NPC allow it. An area moves from Unactivated to
 * Activated when ActiveArea spends its keys. Entering the scene, level changes, NPC additions and
 * each activation all rerun the batch check, and key changes announce the first unactivated area
 * the player can now afford. Goods signals are accepted but ignored here.
 */
using Clientproto;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using System;
using System.Collections.Generic;
using System.Linq;
using vFrame.Core.Singletons;
using GameApp = Game.GameApp;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 主场景区域
    /// </summary>
    public class MainSceneAreas : SceneAreas
    {
        /// <summary>
        /// The number of locked areas, counted in unlock order, that IsAboutToUnlockArea treats as
        /// close to unlocking.
        /// </summary>
        private const int AboutToUnlockCount = 2;
        private const int ConfigUpdateEventId = 1027;
        private const int AreaUnlockedEventId = 1045;
        private const int AreaActiveEventId = 1047;
        private const int AreaUnactivatedEventId = 1048;
        private List<Area> _orderedAreas;
        private readonly NpcModule _npcModule;
        private readonly SceneModule _sceneModule;

        public MainSceneAreas()
        {
            var mm = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager();
            _npcModule = mm.GetModule<NpcModule>();
            _sceneModule = mm.GetModule<SceneModule>();
        }

        public override void LoadAreas(int sceneId, IEnumerable<Clientproto.Area> data)
        {
            // After the base overload runs for the scene id, server states are copied onto the
            // matching entries. Server areas with no entry in Areas are ignored.
            LoadAreas(sceneId);
            foreach (var area in data)
            {
                if (Areas.TryGetValue(area.Id, out var modArea))
                {
                    modArea.State = (AreaState)area.State;
                }
            }

            _orderedAreas = Areas.Values.ToList();
            // This is the unlock order used throughout: lower LevelLimit first, with ties broken
            // by smaller Id.
            _orderedAreas.Sort((area1, area2) =>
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
        }

        public override void RemoveAllAreas()
        {
            Areas.Clear();
            _orderedAreas?.Clear();
        }

        public override IEnumerable<Area> GetAreas(AreaType areaType)
        {
            // Returns the whole ordered list, whatever type is requested.
            return _orderedAreas;
        }

        public override bool IsAboutToUnlockArea(int areaId)
        {
            var count = 0;
            // Only locked areas are counted. With locked areas A, B and C in order, A and B give
            // true and C gives false; an area in any other state gives false.
            foreach (var area in _orderedAreas)
            {
                if (area.State != AreaState.Locked)
                {
                    continue;
                }

                if (area.Id == areaId)
                {
                    return true;
                }

                count++;
                if (count >= AboutToUnlockCount)
                {
                    return false;
                }
            }

            return false;
        }

        private IEnumerable<Area> GetNextCanActiveAreas()
        {
            var currentLevel = _sceneModule.CurrentLevel;
            var lastLevelLimit = 0;
            List<Area> list = new List<Area>();
            // Paid areas are skipped. The walk stops at the first area above the current level, at
            // one behind a locked NPC, or at one already Unactivated, so no new batch opens while
            // another awaits activation. With level 5 and limits 1 (activated) followed by 3, 3
            // and 4 (all locked), both level-3 areas are returned and the level-4 area is not.
            foreach (var area in _orderedAreas)
            {
                if (area.PayId > 0)
                {
                    continue;
                }
                
                if (area.LevelLimit > currentLevel)
                {
                    break;
                }

                if (area.UnlockNpc > 0 && !_npcModule.IsNpcUnlock(area.UnlockNpc))
                {
                    break;
                }

                if (area.State == AreaState.Unactivated)
                {
                    break;
                }
                
                if (area.State != AreaState.Locked)
                {
                    continue;
                }
                
                // The first eligible area sets lastLevelLimit; later areas are added only when
                // they share it.
                if (list.Count == 0)
                {
                    lastLevelLimit = area.LevelLimit;
                    list.Add(area);
                }
                else
                {
                    if (area.LevelLimit == lastLevelLimit)
                    {
                        list.Add(area);
                    }
                }
            }

            return list;
        }

        public override Area GetNextUnlockArea(AreaType areaType)
        {
            // Returns the first non-paid area in unlock order that is not Activated, whether it is
            // Locked or Unactivated, or null when none is left. The type argument is not used.
            foreach (var area in _orderedAreas)
            {
                if (area.PayId > 0)
                {
                    continue;
                }

                if (area.State != AreaState.Activated)
                {
                    return area;
                }
            }

            return null;
        }

        public override void OnSceneKeyChange()
        {
            var key = _sceneModule.CurrentKey;
            // Announces at most one area per call: the first Unactivated area whose key cost is
            // covered and whose KeyView is not yet set. KeyView is then set so the area is not
            // announced again.
            foreach (var area in _orderedAreas)
            {
                if (area.State != AreaState.Unactivated)
                {
                    continue;
                }

                if (area.Keys <= key && !area.KeyView)
                {
                    area.KeyView = true;
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(AreaUnlockedEventId, area.Id);
                    return;
                }
            }
        }

        public override void OnAfterEnterScene()
        {
            TryUnlockedArea();
        }

        public override void OnSceneLevelChange()
        {
            TryUnlockedArea();
        }

        public override void OnNpcAdd()
        {
            TryUnlockedArea();
        }

        public override void OnNewGoods(int goodsId)
        {
        }

        public override void OnAddGoods(int goodsId)
        {
        }

        public override bool ActiveArea(int areaId)
        {
            // Fails without side effects for an unknown id, for an area that is already Activated,
            // or when the keys cannot be subtracted.
            if (!Areas.TryGetValue(areaId, out var area))
            {
                return false;
            }
            if (area.State == AreaState.Activated)
            {
                return false;
            }
            if (!_sceneModule.SubtractionResources(ResourceType.Key, area.Keys))
            {
                return false;
            }
            // The state changes only after the keys are spent. Goods in the area are activated and
            // the events fire before TryUnlockedArea, which can then open the next batch because
            // this area no longer blocks the walk.
            area.State = AreaState.Activated;
            GoodsModule.ActivateGoodsByArea(area, false);
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(ConfigUpdateEventId);
            eventDispatcher.DispatchEvent(AreaActiveEventId, area);
            TryUnlockedArea();
            var actionRecord = new PARActiveArea()
            {
                AreaId = area.Id,
                KeyCost = area.Keys,
                KeyTotal = _sceneModule.CurrentKey,
            };
            //开启区域打点
            PlayerActionReportModule.AddActionRecord(actionRecord);
            Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>().LogActiveArea(areaId);
            return true;
        }

        public override bool SceneAlreadyInitialized(out List<Area> areas)
        {
            var isInitialized = true;
            areas = new List<Area>();
            foreach (var area in _orderedAreas)
            {
                // An area counts as pending when it is Locked yet has no level or NPC requirement.
                // Any such area makes the result false and is added to areas.
                if (area.State == AreaState.Locked && area.LevelLimit == 0 && area.UnlockNpc == 0)
                {
                    areas.Add(area);
                    isInitialized = false;
                }
            }

            return isInitialized;
        }

        private void TryUnlockedArea()
        {
            var nextCanActiveAreas = GetNextCanActiveAreas();
            if (nextCanActiveAreas == null)
            {
                return;
            }

            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            var hasModify = false;
            foreach (var area in nextCanActiveAreas)
            {
                // Each locked area in the batch is set Unactivated, but the unactivated event is
                // sent only for the first one. The config update event is sent once, and only if
                // something changed.
                if (area.State == AreaState.Locked)
                {
                    SetAreaUnactivated(area, false);
                    if (!hasModify)
                    {
                        eventDispatcher.DispatchEvent(AreaUnactivatedEventId, area);
                    }
                    hasModify = true;
                }
            }

            if (!hasModify)
            {
                return;
            }

            eventDispatcher.DispatchEvent(ConfigUpdateEventId);
        }
    }
}
