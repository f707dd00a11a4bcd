/*
 * Tracks which UI entries are locked or unlocked in each scene, driven by Uideblocking config
 * records. Activation caches the needed modules, builds a per-scene list of block types and one
 * UiLockState per record, and registers a scene-level trigger that unlocks AdBottle. After the
 * game is entered, the unlock map from the server is applied. GetAllLockState first re-checks the
 * current scene's conditions against the album, area, level and task modules. ChangeLockState
 * reports an unlock to the action report module and dispatches UiBlockUnlocked.
 * GetLockStateToServer returns the full map for saving.
 */
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using UnityEngine.Purchasing;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.TaskConf;
using XlsxConvert.Auto.Uideblocking;
using static Hotfix.Common.Constant.UIDef;

namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// 界面解锁状态(如入口按钮的lock状态)
    /// </summary>
    public class UiBlockingModule : ModuleBase
    {
        private AreaModule _areaModule;
        private SceneModule _sceneModule;
        private MainTaskModule _taskModule;
        private PhotoAlbumModule _albumModule;
        private PlayerActionReportModule _actionReportModule;
        private UniversalTriggerModule _triggerModule;

        /// <summary>
        /// Only ChangeLockState dispatches through this; other unlock paths raise no event.
        /// </summary>
        private readonly IEventDispatcher _dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();

        //场景id(字典)->该场景下的界面集合
        private readonly Dictionary<int, List<UiBlockType>> _lockDic = new();

        //界面类型(字典)->解锁状态类
        private readonly Dictionary<UiBlockType, UiLockState> _lockStateDic = new();

        private readonly List<IUniversalTrigger> _triggers = new();

        protected override void OnActivate()
        {
            base.OnActivate();
            _areaModule = GetModule<AreaModule>();
            _sceneModule = GetModule<SceneModule>();
            _taskModule = GetModule<MainTaskModule>();
            _albumModule = GetModule<PhotoAlbumModule>();
            _actionReportModule = GetModule<PlayerActionReportModule>();
            _triggerModule = GetModule<UniversalTriggerModule>();

            var configReader = Singleton<GameApp>.Instance().GetConfigReader();
            configReader.TraverseAllRecord<Uideblocking_Uideblocking_Record>(LoadLockStateByConfig);
            RegisterTrigger();
        }

        protected override void OnDeactivate()
        {
            // Triggers are removed before base deactivation while _triggerModule is still set.
            UnregisterTrigger();
            base.OnDeactivate();
        }

        [Event(EventIdDef.EnterGameAfter)]
        public void OnAfterEnterScene(IEvent e)
        {
            // Requires an EnterGameContext; the null-forgiving operator only silences the
            // compiler.
            S2C_EnterScene data = (e.GetContext() as EnterGameContext)!.Data;
            LoadLockStateByServer(data.UnlockFuncs);
        }

        private void RegisterTrigger()
        {
            // The condition of the record with Id 115 is used as the level argument of the
            // trigger.
            Uideblocking_Uideblocking_Record config =
                Singleton<GameApp>.Instance().GetConfigReader()
                    .GetRecord<Uideblocking_Uideblocking_Record>("Id", 115);
            var trigger = _triggerModule.AddTrigger(TriggerTypeDef.SceneLevelUp,
                new UTASceneLevelUp(1, config.Condition), OnSceneLevelUp);
            _triggers.Add(trigger);
        }

        private void OnSceneLevelUp(IUniversalTrigger trigger)
        {
            // If AdBottle has no config record, ChangeLockState does nothing; otherwise it reports
            // the unlock and dispatches the event.
            ChangeLockState(UiBlockType.AdBottle, true);
        }

        private void UnregisterTrigger()
        {
            foreach (var trigger in _triggers)
            {
                _triggerModule.RemoveTrigger(trigger);
            }

            _triggers.Clear();
        }

        /// <summary>
        /// Maps config Type 1 to 4 to the condition kind that CheckAllLockState evaluates; any
        /// other Type is rejected at load.
        /// </summary>
        private static readonly Dictionary<int, TriggerTypeDef> TypeDic = new()
        {
            { 1, TriggerTypeDef.GetNewGoods },
            { 2, TriggerTypeDef.ActiveSpecifiedArea },
            { 3, TriggerTypeDef.GetMainTask },
            { 4, TriggerTypeDef.SceneLevelUp },
        };

        private void LoadLockStateByConfig(Uideblocking_Uideblocking_Record record)
        {
            // An unknown type is logged and skipped before any scene list is created.
            if (!TypeDic.TryGetValue(record.Type, out TriggerTypeDef triggerType))
            {
                Debug.LogError($"LoadLockStateByConfig get TriggerTypeDef fail! type = {record.Type}");
                return;
            }

            if (!_lockDic.TryGetValue(record.Scene, out List<UiBlockType> blockTypeList))
            {
                blockTypeList = new List<UiBlockType>();
                _lockDic.Add(record.Scene, blockTypeList);
            }

            UiBlockType uiBlockType = (UiBlockType)record.Id;
            // Ids must be unique: this check only catches a repeat within one scene, and a repeat
            // from another scene makes _lockStateDic.Add throw.
            if (blockTypeList.Contains(uiBlockType))
            {
                Debug.LogError($"LoadLockStateByConfig repeat id!{record.Id}");
                return;
            }

            blockTypeList.Add(uiBlockType);
            _lockStateDic.Add(uiBlockType, new UiLockState(record.Id, triggerType, record.Condition));
        }

        private void LoadLockStateByServer(IDictionary<int, bool> unlockDic)
        {
            foreach (KeyValuePair<int, bool> kv in unlockDic)
            {
                // A server value can lock or unlock; ids not in config are ignored, and no report
                // or event is sent.
                if (_lockStateDic.TryGetValue((UiBlockType)kv.Key, out UiLockState lockState))
                {
                    lockState.ChangeState(kv.Value);
                }
            }
        }
        
        private void CheckAllLockState()
        {
            // Uses the current scene and level, not the scene passed to GetAllLockState.
            int sceneId = _sceneModule.CurrentSceneId;
            int level = _sceneModule.CurrentLevel;

            if (!_lockDic.TryGetValue(sceneId, out List<UiBlockType> sceneLockList))
            {
                return;
            }

            foreach (UiBlockType blockType in sceneLockList)
            {
                if (!_lockStateDic.TryGetValue(blockType, out UiLockState lockState))
                {
                    continue;
                }

                if (lockState.IsUnLocked())
                {
                    continue;
                }

                // A continue inside this switch moves to the next block type and skips the unlock
                // below; a break falls through to ChangeState.
                switch (lockState.TriggerType)
                {
                    case TriggerTypeDef.GetNewGoods:
                    {
                        int type = _albumModule.TryGetState(lockState.Condition);
                        // Album states -1 and 2 keep the entry locked; any other state unlocks it.
                        if (type == -1 || type == 2)
                        {
                            continue;
                        }

                        break;
                    }
                    case TriggerTypeDef.ActiveSpecifiedArea:
                    {
                        // Unlocks only when the area whose id is Condition, in the current scene,
                        // exists and is Done.
                        Area area = _areaModule.GetArea(sceneId, lockState.Condition);
                        if (area == null || area.State != EmAreaState.Done)
                        {
                            continue;
                        }

                        break;
                    }
                    case TriggerTypeDef.SceneLevelUp:
                        // With Condition 5, level 4 stays locked and level 5 unlocks.
                        if (level < lockState.Condition)
                        {
                            continue;
                        }

                        break;
                    case TriggerTypeDef.GetMainTask:
                        // The entry unlocks once the task is either complete or among the current
                        // tasks.
                        if (!_taskModule.TaskIsComplete(lockState.Condition) &&
                            !_taskModule.GetCurTasks().ContainsKey(lockState.Condition))
                        {
                            continue;
                        }

                        break;
                }

                // Unlocks directly, so these unlocks are neither reported nor announced.
                lockState.ChangeState(true);
            }
        }
        
         public Dictionary<int, bool> GetLockStateToServer()
         {
             Dictionary<int, bool> dic = new();
             foreach (UiLockState lockState in _lockStateDic.Values)
             {
                 // Keyed by the config Id, which is the same number as the block type.
                 dic.Add(lockState.Id, lockState.IsUnLocked());
             }

             return dic;
         }
         
         public void ChangeLockState(UiBlockType blockType, bool isUnlocked)
         {
             // Unknown block types are ignored.
             if (!_lockStateDic.TryGetValue(blockType, out UiLockState lockState))
             {
                 return;
             }

             lockState.ChangeState(isUnlocked);

             // Locking only changes state; reporting and the event happen on unlock.
             if (!isUnlocked)
             {
                 return;
             }

             PARUnlockFunc report = new()
             {
                 Id = (int)blockType
             };
             _actionReportModule.AddActionRecord(report);
             _dispatcher.DispatchEvent(EventIdDef.UiBlockUnlocked, blockType);
         }

         public UiLockState GetLockState(UiBlockType blockType)
         {
             if (!_lockStateDic.TryGetValue(blockType, out UiLockState lockState))
             {
                 return null;
             }

             return lockState;
         }

         public List<UiLockState> GetAllLockState(int sceneId)
         {
             // Re-evaluates conditions for the current scene before building the list, so the
             // result for that scene reflects newly met conditions.
             CheckAllLockState();
             List<UiLockState> list = new();
             // An unknown scene returns an empty list.
             if (!_lockDic.TryGetValue(sceneId, out List<UiBlockType> blockTypeList))
             {
                 return list;
             }

             foreach (UiBlockType blockType in blockTypeList)
             {
                 if (_lockStateDic.TryGetValue(blockType, out UiLockState lockState))
                 {
                     list.Add(lockState);
                 }
             }
             return list;
         }
    }
}
