/*
 * Runs the task lists of kinds 4 and 5 from the task config table and keeps a progress map for
 * them that is saved and loaded by task id. Progress is loaded from the enter-game payload,
 * advanced by callbacks registered with UniversalTriggerModule, and handed back as a GameTaskData
 * message for sending. UpdateShowTasks rebuilds the task list and the lookup dictionary from
 * config, seeds some progress and dispatches GameTaskUpdateState. RegisterTaskCases then adds one
 * trigger for each listed task that is not yet keyed in _triggers. ResetGameTaskData compares the
 * server's day with the stored day and, when they differ, rewinds kind 5 tasks so they can run
 * again. OnActivate must run before any rebuild, because the rebuild and every trigger callback
 * read the cached SceneModule.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Clientproto;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Game;
using Game.Constant;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.TaskConf;

namespace Hotfix.Game.Modules.Task
{
    /// <summary>
    /// Holds all task state in the fields below. Nothing is persisted here: GetGameTaskData builds
    /// the outgoing snapshot, and OnEnterScene reads the incoming one.
    /// </summary>
    public class GameTaskModule:ModuleBase
    {
        // 设定任务分类为“游戏进度
        private const int TaskFourthType=4;
        // 设定任务分类为“创造者情怀
        private const int TaskFifthType=5;

        /// <summary>
        /// GameApp.Instance() is called in the field initializer, so the config reader is resolved
        /// when the module object is constructed, not when it activates.
        /// </summary>
        private readonly global::Game.Core.Configs.IConfigReader _reader = GameApp.Instance().GetConfigReader();
        /// <summary>
        /// Maps task id to its live trigger handle. A missing key means no trigger is registered,
        /// so RegisterTaskCases will try again. A key holding null means the task reached its
        /// Quantity and the trigger was removed.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _triggers = new Dictionary<int, IUniversalTrigger>();
        /// <summary>
        /// The tasks currently listed: every kind 5 task plus each kind 4 task not yet claimed.
        /// Rebuilt from scratch by UpdateShowTasks, and also iterated by RegisterTaskCases.
        /// </summary>
        private readonly List<TaskConf_task_Record> _taskData = new List<TaskConf_task_Record>();
        /// <summary>
        /// Every kind 4 and kind 5 record keyed by Id, whether claimed or not. CheckTaskCanRecv
        /// reads Quantity from it, so it stays empty, and that check returns false, until the first
        /// UpdateShowTasks.
        /// </summary>
        private readonly Dictionary<int,TaskConf_task_Record> _allTaskDict = new Dictionary<int, TaskConf_task_Record>();
        /// <summary>
        /// Progress and claimed flag per task id. Entries are merged in from the server, created
        /// lazily by SetGameTaskProgress and RecvGameTask, and reset by ResetGameTaskData, but
        /// never removed.
        /// </summary>
        private Dictionary<int,GameTaskProgress> _gameTaskProgress = new Dictionary<int, GameTaskProgress>();
        
        private SceneModule _sceneModule;
        /// <summary>
        /// Holds a DateTime.Day value (1 to 31) from the server clock or the save. Zero means no
        /// day has been recorded yet, which OnSceneLevelChange tests for.
        /// </summary>
        private int _gameTaskDay;
        protected override void OnActivate()
        {
            // Cached here because the type 19 branch of UpdateShowTasks and every trigger callback
            // compare against its current scene and level.
            _sceneModule=GetModule<SceneModule>();
        }
        
        /// <summary>
        /// Runs the daily reset first, so a day change rewinds kind 5 tasks before the list is
        /// rebuilt and triggers are re-registered. It then returns a filtered copy of _taskData.
        /// </summary>
        public List<TaskConf_task_Record> GetShowTasks()
        {
            ResetGameTaskData();
            UpdateTasks();
            var showTasks=new List<TaskConf_task_Record>();
            foreach (var t in _taskData)
            {
                // Hides a kind 4 task with MainType 2 and a nonzero MainCondition until the task
                // whose id equals MainCondition is claimed. For example, MainCondition 101 keeps
                // the task hidden until RecvGameTask(101) sets HasRecv. Every other task passes
                // the filter.
                if (t.Kind!=TaskFourthType || t.MainType!=2 
                                           || t.MainCondition == 0 || HasRecvGameTask(t.MainCondition))
                {
                    showTasks.Add(t);
                }
            }

            return showTasks;
        }
        
        /// <summary>
        /// Rebuilds only the lists and seeded progress; it registers no triggers. That is why
        /// RecvGameTask can call it to drop a claimed kind 4 task without touching live triggers.
        /// </summary>
        public void UpdateShowTasks()
        {
            _taskData.Clear();
            _allTaskDict.Clear();
            // The callback runs once per task record, and only kinds 4 and 5 are kept.
            _reader.TraverseAllRecord<TaskConf_task_Record>(s =>
            {
                // 此处设定任务分类为“游戏进度”或者“创造者情怀”
                if (s.Kind==TaskFourthType || s.Kind==TaskFifthType)
                {
                    // 添加到所有任务LIST中
                    _allTaskDict[s.Id]=s;
                    // Kind 5 tasks stay listed after being claimed, so the daily reset can rewind
                    // them and RegisterTaskCases can track them again.
                    if (!HasRecvGameTask(s.Id)|| s.Kind == TaskFifthType)
                    {
                        _taskData.Add(s);
                        // 保证任务数据中都有任务ID
                        if (s.Type == 21)//消耗资源
                        {
                            // Seeds type 21 at progress 1 only when there is no entry, so progress
                            // restored from the server is not overwritten. ResetGameTaskData uses
                            // the same starting value of 1 for this type.
                            if (!_gameTaskProgress.ContainsKey(s.Id))
                            {
                                var task=new GameTaskProgress();
                                task.Progress = 1;
                                _gameTaskProgress[s.Id]=task;
                            }
                        }else if (s.Type == 19)//解锁场景
                        {
                            // Credits a type 19 task with progress 1 if, at rebuild time, the
                            // player is already in the task's Scene at a level of at least
                            // Condition. For example, with Scene 3 and Condition 5, being in scene
                            // 3 at level 7 seeds progress 1. An existing entry is left as is.
                            if (!_gameTaskProgress.ContainsKey(s.Id)&&
                                _sceneModule.CurrentSceneId==s.Scene&& _sceneModule.CurrentLevel>=s.Condition)
                            {
                                var task=new GameTaskProgress();
                                task.Progress = 1;
                                _gameTaskProgress[s.Id]=task;
                            }
                        }
                    }
                }
            });
            // Fires on every rebuild, even when nothing changed, so listeners can refresh from
            // GetShowTasks or CheckTaskCanRecv.
            TaskUpdateState();
        }
        
        /// <summary>
        /// The order matters: the list is rebuilt first so that RegisterTaskCases iterates the
        /// fresh _taskData.
        /// </summary>
        private void UpdateTasks()
        {
            UpdateShowTasks();
            RegisterTaskCases();
        }
        
        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterScene(IEvent e)
        {
            // The context is cast with as, so an event carrying any other context type gives null
            // here and throws NullReferenceException on .Data.
            var dt = (e.GetContext() as EnterGameContext).Data;
            var data = dt.Scene.GameTaskData;
            if (data != null)
            {
                if (data.TaskProgress != null)
                {
                    // Server entries overwrite local entries with the same id. Local ids that are
                    // absent from the payload are kept.
                    foreach (var t in data.TaskProgress)
                    {
                        _gameTaskProgress[t.Key]=t.Value;
                    }
                }

                // Storing the saved day means the ResetGameTaskData call below does nothing if the
                // save is from the same server day. A different day rewinds kind 5 progress.
                _gameTaskDay = data.Day;
            }
            
            // Below the configured scene level, tasks are neither built nor registered on entering
            // the game. OnSceneLevelChange picks them up later.
            var refreshLevel = FunctionUtils.GetIntValue(2023);
            if (dt.Scene.Level >= refreshLevel)
            {
                ResetGameTaskData();
                UpdateTasks();
            }
        }
        
        [Event(EventIdDef.SceneLevelChange)]
        public void OnSceneLevelChange(IEvent e)
        {
            // Unboxes the context as an (int, int, int) tuple and uses Item2 as the level. A
            // context of another type throws InvalidCastException.
            var d = (ValueTuple<int, int, int>) e.GetContext();
            var level = d.Item2;
            var refreshLevel = FunctionUtils.GetIntValue(2023);   //刷新任务的关卡
            if (level < refreshLevel) return;
            // Builds and registers tasks only when no day was stored, meaning the enter-game
            // payload carried no task data and no reset has run yet. The day stays zero here, so
            // the next GetShowTasks still runs the daily reset.
            if (_gameTaskDay == 0)
            {
                UpdateTasks();
            }
        }

        /// <summary>
        /// The event carries no payload. Listeners must query this module for the new state.
        /// </summary>
        private void TaskUpdateState()
        {
            GameApp.Instance()
                .GetEventDispatcher()
                .DispatchEvent(EventIdDef.GameTaskUpdateState);
        }
        
        /// <summary>
        /// A finished task leaves its key in _triggers with a null value, so it is not registered
        /// again until the daily reset clears that key for a Kind 5 task.
        /// </summary>
        private void RegisterTaskCases()
        {
            foreach (var t in _taskData)
            { 
                // Because of this key check, repeated UpdateTasks calls never stack a second
                // trigger for the same id.
                if(!_triggers.ContainsKey(t.Id))
                    RegisterTask(t.Type, t.Id, t.Condition);
            }
        }
        
        /// <summary>
        /// The record is looked up again by id so each callback captures its own taskData for Scene
        /// and Quantity. An unknown id returns before _triggers is touched, so the next
        /// RegisterTaskCases tries it again.
        /// </summary>
        private void RegisterTask(int type, int id, int condition)
        {
            // Not found leaves no key, which keeps the id eligible for registration later.
            if (!_reader.TryGetRecord<TaskConf_task_Record>("Id",id, out var taskData)) return;
        
            var utm = GetModule<UniversalTriggerModule>();
            switch (type)
            {
                // Every counting case below follows one pattern. Events from another scene are
                // ignored. If progress is already at Quantity (for example, restored from the
                // save), the trigger is removed without dispatching. Otherwise progress goes up by
                // one, and on reaching Quantity the trigger is removed, its key set to null and
                // the state event dispatched. For example, with Quantity 3 and progress 2, one
                // event sets progress to 3, unregisters the trigger and notifies listeners.
                case 1:
                    // condition is passed into the trigger arguments. The callback's s parameter
                    // is not read by this case.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            // _triggers[id] is read when the callback runs, so it removes the
                            // handle stored for this id by the assignment above.
                            utm.RemoveTrigger(_triggers[id]);
                            // Setting the value to null, instead of removing the key, keeps
                            // RegisterTaskCases from registering the finished task again.
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 2:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.Merge5Goods, new UTAMerge5Goods(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 3:
                    // Empty arguments mean every event of this trigger type counts, with no
                    // per-task filter beyond the scene check.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CompleteAnyOrders,UniversalTriggerArgs.Empty ,(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 4:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.PurchaseItems, new UTAPurchaseItems(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 5:
                    // Consumption tasks add the consumed amount instead of one. The resource is
                    // fixed to Gold, so condition is not used in this case.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Gold),(t, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        // An event whose result is not a UTRConsumeResource changes nothing, and
                        // the trigger stays registered.
                        if (!(t.GetResult() is UTRConsumeResource d))
                            return UniTask.CompletedTask;
                        var overflowValue = d.DeltaValue;
                        // Progress is clamped to Quantity. For example, with Quantity 1000,
                        // progress 900 and DeltaValue 250, Math.Min(1150, 1000) stores 1000 and
                        // completes the task.
                        SetGameTaskProgress(id, Math.Min(progress + overflowValue, taskData.Quantity));
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 7:
                    // Counts every area activation in the task's scene, with no argument filter.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.ActiveAnyArea,UniversalTriggerArgs.Empty,(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 8: //砍树次数
                    // Counts one per tree-felling event that matches condition in
                    // UTAFellingResourceTree.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.FellingResourceTree, new UTAFellingResourceTree(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 9:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.OpenBox, new UTAOpenBox(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 10:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CollectMaterials, new UTACollectMaterials(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 11:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.UseWorker, new UTAUseWorker(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 12://获得物品
                    // Each new-goods event that passes the UTAGetNewGoods(condition) filter adds
                    // one.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.GetNewGoods, new UTAGetNewGoods(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 13://城堡升级
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.UseCastle, new UTAUseCastle(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 14:
                    // Registers the same trigger type with the same arguments as case 8, so tasks
                    // of type 8 and type 14 advance identically.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.FellingResourceTree, new UTAFellingResourceTree(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 15:
                    // Same as the Gold case but for Diamond: DeltaValue is added and clamped to
                    // Quantity.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Diamond),(t, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        if(!(t.GetResult() is UTRConsumeResource d))
                            return UniTask.CompletedTask;
                        var overflowValue=d.DeltaValue;
                        SetGameTaskProgress(id, Math.Min(progress + overflowValue, taskData.Quantity));

                        if(GetGameTaskProgress(id)>=taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 16:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CompleteBuildGoods, new UTACompleteBuildGoods(condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                
                case 19:
                    // Both the task's Scene and condition go into the arguments. If
                    // UpdateShowTasks already seeded progress 1 and Quantity is 1, the first
                    // callback finds the task complete and removes the trigger without
                    // dispatching.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.SceneLevelUp, new UTASceneLevelUp(taskData.Scene,condition),(s, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;

                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        SetGameTaskProgress(id, progress + 1);
                        if (GetGameTaskProgress(id) >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                case 20:
                    // Same as the Gold case but for Power: DeltaValue is added and clamped to
                    // Quantity.
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Power),(t, token) =>
                    {
                        if (taskData.Scene != _sceneModule.CurrentSceneId)
                            return UniTask.CompletedTask;
                        
                        var progress = GetGameTaskProgress(id);
                        if (progress >= taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            return UniTask.CompletedTask;
                        }
                        if(!(t.GetResult() is UTRConsumeResource d))
                            return UniTask.CompletedTask;
                        var overflowValue=d.DeltaValue;
                        SetGameTaskProgress(id, Math.Min(progress + overflowValue, taskData.Quantity));

                        if(GetGameTaskProgress(id)>=taskData.Quantity)
                        {
                            utm.RemoveTrigger(_triggers[id]);
                            _triggers[id] = null;
                            TaskUpdateState();
                            return UniTask.CompletedTask;
                        }
                        return UniTask.CompletedTask;
                    });
                    break;
                    
                // Types without a case here, such as 21, get no trigger and no _triggers key, so
                // RegisterTaskCases retries them on every call without effect.
                default:
                    break;
            }
        }

        /// <summary>
        /// Builds the outgoing snapshot: the stored day plus one map entry per progress entry,
        /// keyed by task id.
        /// </summary>
        public GameTaskData GetGameTaskData()
        {
            var data=new GameTaskData
            {
                Day=_gameTaskDay,
            };

            foreach (var t in _gameTaskProgress)
            {
                data.TaskProgress[t.Key] = t.Value;
            }
            return data;
        }
        /// <summary>
        /// Compares only the day-of-month from the server clock. For example, a stored 14 and a
        /// server day of 15 triggers a reset, while a stored 15 returns at once. The reset does not
        /// rebuild the list, so callers follow it with UpdateTasks.
        /// </summary>
        public void ResetGameTaskData()
        {
            var dd = HotfixApp.Instance().GetNetworkManager().GetGameServerDateTime();
            if (_gameTaskDay == dd.Day)
                return;
            _gameTaskDay = dd.Day;
            // Only entries whose id resolves to a kind 5 record are rewound. Kind 4 progress and
            // claimed flags persist across days, and ids missing from config are skipped.
            foreach (var t in _gameTaskProgress)
            {
                if (_reader.TryGetRecord<TaskConf_task_Record>("Id", t.Key, out var taskData))
                {
                    if (taskData.Kind == TaskFifthType)
                    {
                        // Type 21 restarts at 1, matching the seed in UpdateShowTasks. All other
                        // types restart at 0, and the claimed flag is cleared.
                        t.Value.Progress = taskData.Type == 21 ? 1 : 0;
                        t.Value.HasRecv=false;
                        // Only finished (null) trigger keys are removed, so RegisterTaskCases
                        // re-registers them. A still-live trigger keeps its key and is not
                        // registered twice.
                        if (_triggers.TryGetValue(t.Key, out var trigger) && trigger == null)
                            _triggers.Remove(t.Key);
                    }
                }
            }
        }
        
        /// <summary>
        /// An unknown id reads as 0 and no entry is created.
        /// </summary>
        public int GetGameTaskProgress(int taskId)
        {
            if (_gameTaskProgress.ContainsKey(taskId))
            {
                return _gameTaskProgress[taskId].Progress;
            }

            return 0;
        }
        
        public bool HasRecvGameTask(int taskId)
        {
            // An unknown id counts as not claimed.
            return _gameTaskProgress.ContainsKey(taskId) && _gameTaskProgress[taskId].HasRecv;
        }
        
        /// <summary>
        /// Creates a missing entry with default progress before marking it claimed. Progress is not
        /// checked here, so callers test it first, for example with CheckTaskCanRecv.
        /// </summary>
        public void RecvGameTask(int taskId)
        {
            if (!_gameTaskProgress.ContainsKey(taskId))
            {
                _gameTaskProgress[taskId]=new GameTaskProgress();
            }
            
            _gameTaskProgress[taskId].HasRecv = true;
            // The rebuild drops a claimed kind 4 task from _taskData and may reveal kind 4 tasks
            // that list this id as their MainCondition.
            UpdateShowTasks();
        }
        
        /// <summary>
        /// Stores the value as given, with no clamping or event. The trigger callbacks clamp and
        /// dispatch themselves.
        /// </summary>
        public void SetGameTaskProgress(int taskId, int progress)
        {
            if (!_gameTaskProgress.ContainsKey(taskId))
            {
                _gameTaskProgress[taskId]=new GameTaskProgress();
            }
            
            _gameTaskProgress[taskId].Progress = progress;
        }

        /// <summary>
        /// Splits a '|'-separated list of integers. Without a '|', an empty string gives [0], and
        /// anything else is parsed as a float and truncated, so "3.7" gives [3]. With a '|', each
        /// piece must be an integer: "1|2|3" gives [1, 2, 3], while "1.5|2" or a trailing "1|"
        /// throws FormatException.
        /// </summary>
        public List<int> SubSeekString(string seekString)
        {
            var result = new List<int>();
            if (!seekString.Contains('|'))
            {
                if (seekString == "")
                {
                    result.Add(0);    
                }
                else
                {
                    result.Add((int) float.Parse(seekString, CultureInfo.InvariantCulture));
                }
                return result;
            }
            foreach (var item in seekString.Split('|'))
            {
                result.Add(int.Parse(item, CultureInfo.InvariantCulture));
            }

            return result;
        }

        /// <summary>
        /// Returns true as soon as one progress entry for a known kind 4 or kind 5 task has reached
        /// Quantity and is not yet claimed. For example, progress 5 against Quantity 5 with HasRecv
        /// false returns true. Ids that are absent from _allTaskDict are ignored.
        /// </summary>
        public bool CheckTaskCanRecv()
        {
            foreach (var t in _gameTaskProgress)
            {
                if (_allTaskDict.TryGetValue(t.Key, out var taskData))
                {
                    if (t.Value.Progress >= taskData.Quantity && !t.Value.HasRecv)
                    {
                        return true;
                    }
                }
            }

            return false;
        }
    }
}
