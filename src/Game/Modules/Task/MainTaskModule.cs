/*
 * Tracks main-line tasks: it loads every task config record of kind 1, rebuilds the player's
 * current tasks from server data on game entry, and keeps their progress, state and rewards up to
 * date. Game events reach it through universal triggers: some handlers unlock new tasks whose
 * start condition matches, and a per-task completion trigger from RegisterFinishTasks adds
 * progress until the configured quantity is met. A task's State is 0 when finished, 2 while in
 * progress, and 1 is placed first by sorting. The remaining public methods build ordered task
 * lists for the home UI and export progress back to the server format.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Plot;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.CreateTopView;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.UI.Task;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.TaskConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Modules.Task
{
    public class MainTaskModule : ModuleBase
    {
        /// <summary>
        /// Config Kind value that marks a record as a main task, and the event context value that
        /// OnEnterScene reacts to.
        /// </summary>
        private const int MainTaskType = 1;
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Completion trigger handles keyed by task id, filled by RegisterFinishTasks so its
        /// handlers can remove their own trigger once the task finishes.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _triggers = new Dictionary<int, IUniversalTrigger>();

        /// <summary>
        /// Every main-task config record keyed by task id, built once on activation; tasks are
        /// looked up here before they become current.
        /// </summary>
        private readonly Dictionary<int, TaskInfo> _taskInfos = new Dictionary<int, TaskInfo>();

        /// <summary>
        /// Tasks the player currently holds, finished or not, keyed by task id; progress and State
        /// live only here.
        /// </summary>
        private readonly Dictionary<int, TaskInfo> _curTasks = new Dictionary<int, TaskInfo>();
        private SceneModule _sceneModule;
        private PlayerModule _playerModule;
        private EventLogModule _eventLogModule;

        /// <summary>
        /// Caches sibling modules and fills _taskInfos, which must happen before the enter-game
        /// event because restoring server tasks reads those records.
        /// </summary>
        protected override void OnActivate()
        {
            _sceneModule = GetModule<SceneModule>();
            _playerModule = GetModule<PlayerModule>();
            _eventLogModule = GetModule<EventLogModule>();
            //读取表格所有数据，存储所有数据数据结构
            SetInItTaskInfos();
        }

        /// <summary>
        /// Order matters: SetInitCurTask fills _curTasks from the server, and only then can
        /// RegisterFinishTasks create a completion trigger for each held task.
        /// </summary>
        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterGame(IEvent e)
        {
            //注册任务面板
            RegisterTask();
            //根据后台数据初始化进度
            SetInitCurTask(e);
            //构建需要的完成条件
            foreach (var task in _curTasks) RegisterFinishTasks(task.Key);
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnEnterScene(IEvent e)
        {
            // The context is cast straight to int, so this event must carry an int; any value
            // other than MainTaskType is ignored.
            if ((int)e.GetContext() != MainTaskType)
            {
                return;
            }

            var tasks = GetCurTasksList(null);
            var ids = new List<int>();
            if (tasks.Count > 0)
            {
                foreach (var task in tasks)
                {
                    ids.Add(task.Info.Id);
                }
            }
            else
            {
                // With no current tasks the UI receives null Ids rather than an empty list.
                ids = null;
            }

            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.RefreshMainTaskUi, new MainTaskRefreshData
            {
                Ids = ids,
                IsAddNewTask = true,
                IsEnterScene = true
            });
        }

        /// <summary>
        /// 需要合成的任务是配表构造出来的，因为需要的物品是最顶层的物品，用读取到的数据构造任务信息
        /// </summary>
        private void SetInItTaskInfos()
        {
            // Starts from empty so a second activation does not hit duplicate keys in Add.
            _taskInfos.Clear();
            var taskInfo = new TaskInfo();
            _reader.TraverseAllRecord<TaskConf_task_Record>(s =>
            {
                switch (s.Kind)
                {
                    // Only main-task records are kept; every other Kind is skipped. Each stored
                    // entry starts with State 2 and Count 0.
                    case MainTaskType:
                        taskInfo.State = 2;
                        taskInfo.Count = 0;
                        taskInfo.Info = s;
                        _taskInfos.Add(s.Id, taskInfo);
                        break;
                }
            });
        }

        /// <summary>
        /// Returns true only for a known task whose Condition is zero or more and whose Description
        /// is empty; unknown ids give false.
        /// </summary>
        public bool JudgeCreateGoodsTask(int taskId)
        {
            if (!_taskInfos.ContainsKey(taskId))
            {
                return false;
            }
            if (_taskInfos[taskId].Info.Condition >= 0 && _taskInfos[taskId].Info.Description == "")
            {
                return true;
            }
            return false;
        }
        private void SetInitCurTask(IEvent e)
        {
            //根据后台数据创建任务
            var data = e.GetContext() as EnterGameContext;
            // Each server task becomes a current task: Status true maps to State 0 (finished),
            // false to State 2, and Progress becomes Count. A server id missing from _taskInfos
            // makes AddAndSetState throw on the dictionary lookup.
            foreach (var task in data.Data.Scene.MainTask.Tasks)
            {
                var state = task.Value.Status ? 0 : 2;
                var count = task.Value.Progress;
                AddAndSetState(task.Key, state, count);
            }
        }

        /// <summary>
        /// 添加或者修改相应状态和数量
        /// </summary>
        private void AddAndSetState(int taskId, int state, int count)
        {
            // An existing entry keeps its config record and takes the new count and state; a new
            // entry takes its record from _taskInfos.
            if (_curTasks.ContainsKey(taskId))
            {
                var newInfo = new TaskInfo
                {
                    Count = count,
                    State = state,
                    Info = _curTasks[taskId].Info
                };
                _curTasks[taskId] = newInfo;
            }
            else
            {
                var newInfo = new TaskInfo
                {
                    Count = count,
                    State = state,
                    Info = _taskInfos[taskId].Info
                };
                _curTasks.Add(taskId, newInfo);
            }
        }

        /// <summary>
        /// Hands out the live dictionary, so callers see later changes and any edits they make
        /// reach this module.
        /// </summary>
        public Dictionary<int, TaskInfo> GetCurTasks()
        {
            return _curTasks;
        }

        public TaskInfo GetCurTaskById(int taskId)
        {
            return _curTasks[taskId];
        }

        /// <summary>
        /// Ids in taskIds come first in the given order (unknown ids skipped), then the remaining
        /// current tasks. SortCurList then regroups them, so that order holds only within each
        /// State group.
        /// </summary>
        public List<TaskInfo> GetCurTasksList(List<int> taskIds)
        {
            var list = new List<TaskInfo>();
            if (taskIds != null)
            {
                foreach (var id in taskIds)
                {
                    if (_curTasks.ContainsKey(id))
                    {
                        list.Add(_curTasks[id]);
                    }
                }
            }

            foreach (var vPair in _curTasks)
            {
                if (!list.Contains(vPair.Value))
                {
                    list.Add(vPair.Value);
                }
            }

            list = SortCurList(list);
            return list;
        }

        /// <summary>
        /// Builds State 1 tasks first, then State 2 tasks, both in input order; State 0 (finished)
        /// and any other value are dropped. Example: states [2, 1, 0, 2] give [1, 2, 2].
        /// </summary>
        private List<TaskInfo> SortCurList(List<TaskInfo> list)
        {
            var openList = new List<TaskInfo>();
            foreach (var task in list)
            {
                if (task.State == 1)
                {
                    openList.Add(task);
                }
            }

            var newList = new List<TaskInfo>();
            newList.AddRange(openList);
            foreach (var vPair in list)
            {
                if (vPair.State == 2)
                {
                    newList.Add(vPair);
                }
            }

            return newList;
        }

        /// <summary>
        /// Throws if the id is not a main-task record.
        /// </summary>
        public TaskInfo GetTaskInfo(int taskId)
        {
            return _taskInfos[taskId];
        }

        /// <summary>
        /// 注册任务弹出面板
        /// </summary>
        private void RegisterTask()
        {
            // Every trigger is added on each enter-game event; FinishMainTask gets both a
            // completion dialog and FinishTaskHandler, and GetMainTask gets both the plot handler
            // and the new-task dialog, each with its own priority.
            var utm = GetModule<UniversalTriggerModule>();
            //弹出任务完成提示框
            utm.AddTrigger(TriggerTypeDef.FinishMainTask, UniversalTriggerArgs.Empty,
                new UTHCreateNonOverlayableTopView<TaskCompletedDialog>(true, TriggerPriorityDef.High));
            //主线任务完成添加新任务
            utm.AddTrigger(TriggerTypeDef.FinishMainTask, UniversalTriggerArgs.Empty, FinishTaskHandler);
            //获得新物品触发，检查是否需要开启新任务
            utm.AddTrigger(TriggerTypeDef.GetNewGoods, new UTAGetNewGoods(), NewGoodsHandler);
            //合成新物品触发
            utm.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(), MergeGoodsHandler);
            //解锁区域触发
            utm.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty, UnlockAnyAreaHandler);
            //引导结束触发
            utm.AddTrigger(TriggerTypeDef.CompleteGuideGroup, new UTACompleteGuideGroup(), GuideEndHandler);
            //城堡等级增加触发
            utm.AddTrigger(TriggerTypeDef.SceneLevelUp, new UTASceneLevelUp(1), ChangeLevelHandler);
            //新任务出现弹出面板,添加播放剧情
            utm.AddTrigger(TriggerTypeDef.GetMainTask, new UTAGetMainTask(),
                new UTHFunctorAsync(PlotHandler, TriggerPriorityDef.EnterPlot));
            // A second GetMainTask trigger shows the new-task dialog at ShowMainTask priority,
            // separate from the plot trigger above.
            utm.AddTrigger(TriggerTypeDef.GetMainTask, new UTAGetMainTask(),
                new UTHCreateNonOverlayableTopView<NewTaskDialog>(true,TriggerPriorityDef.ShowMainTask));
        }

        /// <summary>
        /// Turns a new-goods result into an unlock check keyed by that goods id; other result types
        /// are ignored.
        /// </summary>
        private void NewGoodsHandler(IUniversalTrigger trigger)
        {
            if (trigger.GetResult() is UTRGetNewGoods utrGetNewGoods)
            {
                var goodId = utrGetNewGoods.GoodsId;
                CheckAndGetNewTask(TaskTriggerType.NewGoods, goodId);
            }
        }

        /// <summary>
        /// Same path as new goods, using the merged goods id with the Merge trigger type.
        /// </summary>
        private void MergeGoodsHandler(IUniversalTrigger trigger)
        {
            if (trigger.GetResult() is UTRMergeGoods utrMergeGoods)
            {
                var goodId = utrMergeGoods.GoodsId;
                CheckAndGetNewTask(TaskTriggerType.Merge, goodId);
            }
        }

        /// <summary>
        /// 检查当前拥有的事件，是否需要出现新任务
        /// </summary>
        private void CheckAndGetNewTask(TaskTriggerType type, int id)
        {
            var newIdList = new List<int>();
            foreach (var pair in _taskInfos)
            {
                // A record unlocks when its MainType equals the trigger type, its MainCondition
                // equals the event id, it is not already current, and CheckCanTrigger allows it.
                if (pair.Value.Info.MainType == (int)type && pair.Value.Info.MainCondition == id &&
                    !_curTasks.ContainsKey(pair.Key) && CheckCanTrigger(pair.Key))
                {
                    _curTasks.Add(pair.Key, pair.Value);
                    // When the unlocking id is also the task's own Condition and Type is not 9,
                    // one unit of progress is counted at once, through ChangeTaskState's clamp.
                    if (id == pair.Value.Info.Condition && pair.Value.Info.Type != 9)
                    {
                        //如果当前效果是合成任务 装扮黑镜活动不符合
                        ChangeTaskState(pair.Key, true, 1);
                    }

                    newIdList.Add(pair.Key);
                    var taskConf = pair.Value.Info;
                    _eventLogModule.LogTaskStart(taskConf);
                    // The new task gets its completion trigger right away, so later events count
                    // toward it.
                    RegisterFinishTasks(pair.Key);
                }
            }

            // Sent on every check, with an empty list when nothing unlocked.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.TaskHadTo, newIdList);
        }

        /// <summary>
        /// Area unlocks use the area id as the MainCondition to match.
        /// </summary>
        private void UnlockAnyAreaHandler(IUniversalTrigger trigger)
        {
            if (trigger.GetResult() is UTRActiveAnyArea utrActiveAnyArea)
            {
                var id = utrActiveAnyArea.AreaId;
                CheckAndGetNewTask(TaskTriggerType.NewArea, id);
            }
        }

        /// <summary>
        /// Finishing a task can unlock tasks whose MainCondition is that finished task id.
        /// </summary>
        private void FinishTaskHandler(IUniversalTrigger trigger)
        {
            if (trigger.GetResult() is UTRFinishMainTask utrFinishMainTask)
            {
                var id = utrFinishMainTask.TaskId;
                CheckAndGetNewTask(TaskTriggerType.FinishTask, id);
            }
        }

        /// <summary>
        /// Only goods of GoodType 20 continue. Every other goods id in the same chain from
        /// PhotoAlbumModule is passed to CheckAndFinish, which closes type 17 tasks aimed at those
        /// goods.
        /// </summary>
        public void FinishHero(int heroId)
        {
            Logger.Info(LogTagDef.Game, "[任务]合成了英雄检查所有链条");
            var pre = _reader.GetRecord<GoodsConf_Goods_Record>("Id", heroId);
            if (pre.GoodType != 20)
            {
                Logger.Info(LogTagDef.Game, "[任务]不是合成NPC的任务，忽略");
                return;
            }

            var linkList = GetModule<PhotoAlbumModule>().FindGoodsIdList(heroId);
            Logger.Info("链条idlist为:" + linkList);
            foreach (var id in linkList)
            {
                if (id != heroId)
                {
                    CheckAndFinish(id);
                }
            }
        }

        /// <summary>
        /// 任务检查当前任务是否可以触发，目前只有英雄任务需要检查
        /// </summary>
        private bool CheckCanTrigger(int taskId)
        {
            Logger.Info("检查是否可以触发任务id:" + taskId);
            // Ids without a config record are allowed through.
            if (!_taskInfos.ContainsKey(taskId))
            {
                Logger.Info("[任务检查]没有找到taskId");
                return true;
            }

            var taskConf = _taskInfos[taskId].Info;
            //为英雄任务检查
            if (taskConf.Type == 17 || taskConf.Type == 1)
            {
                var goodId = taskConf.Condition;
                var record = _reader.GetRecord<GoodsConf_Goods_Record>("Id", goodId);
                //是否是英雄，英雄任务没开启
                if (record.GoodType == 20)
                {
                    if (GetModule<NpcModule>().IsNpcUnlock(goodId))
                    {
                        Logger.Info( "英雄任务，不过有了英雄，忽略任务");
                        return false;
                    }
                }

                var linkList = GetModule<PhotoAlbumModule>().FindGoodsIdList(goodId);
                var hadHero = false;
                var npcId = 0;
                // Stops at the first GoodType 20 entry; later ones in the chain are not checked.
                foreach (var id in linkList)
                {
                    var goods = _reader.GetRecord<GoodsConf_Goods_Record>("Id", id);
                    if (goods.GoodType == 20)
                    {
                        hadHero = true;
                        npcId = goods.Id;
                        break;
                    }
                }

                if (hadHero && GetModule<NpcModule>().IsNpcUnlock(npcId))
                {
                    Logger.Info("[任务检查]忽略任务任务id为:" + taskId);
                    return false;
                }
            }

            return true;
        }

        private void CheckAndFinish(int goodsId)
        {
            // Ids are gathered first and changed afterwards, because ChangeTaskState writes into
            // _curTasks, which the first loop is enumerating.
            var removeList = new List<int>();
            foreach (var pair in _curTasks)
            {
                if (pair.Value.Info.Type == 17)
                {
                    if (goodsId == pair.Value.Info.Condition)
                    {
                        removeList.Add(pair.Value.Info.Id);
                    }
                }
            }

            foreach (var taskId in removeList)
            {
                //17任务是只做一次的，达成后直接变完成状态
                ChangeTaskState(taskId, true, 10);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.FinishMainTask, taskId);
            }
        }

        /// <summary>
        /// Level values are matched against MainCondition with the Level trigger type.
        /// </summary>
        private void ChangeLevelHandler(IUniversalTrigger trigger)
        {
            if (trigger.GetResult() is UTRSceneLevelUp sceneLevelUp)
            {
                var level = sceneLevelUp.Level;
                CheckAndGetNewTask(TaskTriggerType.Level, level);
            }
        }

        //引导结束的时候检查任务
        private void GuideEndHandler(IUniversalTrigger trigger)
        {
            // The finished guide group id is matched against MainCondition with the GuideEnd
            // trigger type.
            if (trigger.GetResult() is UTRCompleteGuideGroup utrCompleteGuideGroup)
            {
                var id = utrCompleteGuideGroup.CompleteGuideGroupId;
                CheckAndGetNewTask(TaskTriggerType.GuideEnd, id);
            }
        }

        private async UniTask PlotHandler(IUniversalTrigger trigger, CancellationToken token)
        {
            if (trigger.GetResult() is UTRGetMainTask getTaskResult)
            {
                var getTasks = getTaskResult.TaskIds;
                // Plots run one after another in the order of the new task ids; tasks with Plot 0
                // or less are skipped. Each id must already be in _curTasks or the indexer throws.
                foreach (var taskId in getTasks)
                {
                    if (_curTasks[taskId].Info.Plot > 0)
                    {
                        await GetModule<PlotModule>().EnterPlotAsync(_curTasks[taskId].Info.Plot);
                    }
                }
            }
        }

        private void RegisterFinishTasks(int id)
        {
            // Ids that are not current get no trigger.
            if (!_curTasks.ContainsKey(id))
            {
                return;
            }

            var utm = GetModule<UniversalTriggerModule>();
            var goodsId = _curTasks[id].Info.Condition;
            var sceneId = _curTasks[id].Info.Scene;
            var sceneModule = GetModule<SceneModule>();
            //需要检查是否是当前场景的id不是当前场景的id直接返回

            void ChangeAndMerge(IUniversalTrigger trigger)
            {
                // A task already finished removes its own trigger and ignores the event.
                // _triggers[id] is read at call time, after the switch below has stored the
                // handle.
                if (_curTasks[id].State == 0)
                {
                    utm.RemoveTrigger(_triggers[id]);
                    return;
                }

                // Events count only while the player is in the task's configured scene.
                if (sceneModule.CurrentSceneId != sceneId)
                {
                    return;
                }

                var ed = Singleton<GameApp>.Instance().GetEventDispatcher();
                // Progress is added only while below Quantity. Type 1 adds the merged count from
                // the result, and every other type adds 1; a type 1 event without a merge result
                // adds nothing.
                if (_curTasks[id].Count < _curTasks[id].Info.Quantity)
                {
                    if (_curTasks[id].Info.Type == 1)
                    {
                        if (trigger.GetResult() is UTRMergeGoods utrMergeGoods)
                        {
                            ChangeTaskState(id, true, utrMergeGoods.Count);
                        }
                    }
                    else
                    {
                        ChangeTaskState(id, true, 1);
                    }

                    ed.DispatchEvent(EventIdDef.RefreshMainTaskRate, id);
                }

                // Once the count reaches Quantity, ChangeTaskState sets State 0: the trigger is
                // removed, and the reward, completion log and FinishMainTask event follow in that
                // order. FinishMainTask then drives the dialog and unlock triggers registered in
                // RegisterTask.
                if (_curTasks[id].State == 0)
                {
                    utm.RemoveTrigger(_triggers[id]);
                    ReceiveReward(_curTasks[id].Info);
                    _eventLogModule.LogTaskComplete(_curTasks[id].Info);
                    ed.DispatchEvent(EventIdDef.FinishMainTask, id);
                }
            }

            // Resource version of the handler: progress grows by the consumed amount, DeltaValue,
            // and results that are not resource consumption are ignored.
            void HandleResource(IUniversalTrigger trigger)
            {
                if (_curTasks[id].State == 0)
                {
                    utm.RemoveTrigger(_triggers[id]);
                    return;
                }

                if (sceneModule.CurrentSceneId != sceneId)
                {
                    return;
                }
                var ed = Singleton<GameApp>.Instance().GetEventDispatcher();
                if (trigger.GetResult() is UTRConsumeResource utrConsumeResource)
                {
                    //挖到金币的时候执行触发
                    if (_curTasks[id].Count < _curTasks[id].Info.Quantity)
                    {
                        // Example: Count 80, Quantity 100, DeltaValue 50 gives 130, clamped to
                        // 100, and State becomes 0.
                        ChangeTaskState(id, true, utrConsumeResource.DeltaValue);
                        ed.DispatchEvent(EventIdDef.RefreshMainTaskRate, id);
                    }

                    if (_curTasks[id].State == 0)
                    {
                        utm.RemoveTrigger(_triggers[id]);
                        ReceiveReward(_curTasks[id].Info);
                        _eventLogModule.LogTaskComplete(_curTasks[id].Info);
                        ed.DispatchEvent(EventIdDef.FinishMainTask, id);
                    }
                }
            }

            // Maps the config Type to the game event that advances the task, mostly filtered by
            // the Condition goods id. Types 5 and 15 watch gold and diamond spending. A type with
            // no case here, such as 6, gets no completion trigger and never advances through this
            // module.
            switch (_curTasks[id].Info.Type)
            {
                // Merge Any Level Goods   通过
                case 1:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(goodsId), ChangeAndMerge);
                    break;
                // Merge Same Level Goods  合并5级商品
                case 2:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.Merge5Goods, new UTAMerge5Goods(goodsId), ChangeAndMerge);
                    break;
                // Complete any orders 完成任意订单
                case 3:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CompleteAnyOrders, UniversalTriggerArgs.Empty, ChangeAndMerge);
                    break;
                // Spend Gems 花费钻x个
                case 4:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.PurchaseItems, new UTAPurchaseItems(goodsId), ChangeAndMerge);
                    break;
                // Collect Coins 
                case 5:
                    _triggers[id] =
                        utm.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Gold), HandleResource);
                    break;
                // Unlock New Area  解锁新区域
                case 7:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty, ChangeAndMerge);
                    break;
                // Fell trees 砍伐树x棵
                case 8:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.FellingResourceTree, new UTAFellingResourceTree(goodsId),
                        ChangeAndMerge);
                    break;
                // Open Chests 开除箱子x个
                case 9:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.OpenBox, new UTAOpenBox(goodsId), ChangeAndMerge);
                    break;
                // Collect Sticks 收集对应芽类型物品，采集宝箱
                case 10:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CollectMaterials, new UTACollectMaterials(goodsId), ChangeAndMerge);
                    break;
                // Use Worker助手数量达到x个 
                case 11:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.UseWorker, new UTAUseWorker(goodsId), ChangeAndMerge);
                    break;
                // Unlock a new item 解锁x个新物品
                case 12:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.GetNewGoods, new UTAGetNewGoods(goodsId), ChangeAndMerge);
                    break;
                // Upgrade Castle 使用城堡等级
                case 13:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.UseCastle, new UTAUseCastle(goodsId), ChangeAndMerge);
                    break;
                // Finish Resource Tree砍伐树x棵
                case 14:
                    _triggers[id] =
                        utm.AddTrigger(TriggerTypeDef.FinishResourceTree, new UTAFinishResourceTree(goodsId), ChangeAndMerge);
                    break;
                // Spend Diamonds花费钻x个
                case 15:
                    _triggers[id] =
                        utm.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Diamond), HandleResource);
                    break;
                // Build Orchid 自定义
                case 16:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.CompleteBuildGoods, new UTACompleteBuildGoods(goodsId), ChangeAndMerge);
                    break;
                // NPC Unlock英雄任务 通过
                case 17:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.AddGoods, new UTAAddGoods(goodsId), ChangeAndMerge);
                    break;
                //装饰黑镜活动
                case 18:
                    _triggers[id] = utm.AddTrigger(TriggerTypeDef.GoodsDigOnce, new UTAGoodsDigOnce(goodsId), ChangeAndMerge);
                    break;
            }
        }

        /// <summary>
        /// Only positive amounts are granted: gold and diamonds go to the player, experience goes
        /// to the current scene.
        /// </summary>
        private void ReceiveReward(TaskConf_task_Record record)
        {
            if (record == null)
            {
                return;
            }
            if (record.Gold > 0)
            {
                _playerModule.AddPlayerResources(ResourceType.Gold, record.Gold);
            }

            if (record.Diamond > 0)
            {
                _playerModule.AddPlayerResources(ResourceType.Diamond, record.Diamond);
            }

            if (record.Exp > 0)
            {
                _sceneModule.AddSceneResources(ResourceType.Exp, record.Exp);
            }
        }

        public void ChangeTaskState(int taskId, bool isAddCount = false, int count = 0)
        {
            if (!_curTasks.ContainsKey(taskId))
            {
                return;
            }


            // With isAddCount the new count is Count plus count, capped at Quantity; without it
            // the count stays the same and only State is recomputed. Example: Count 3, Quantity 5,
            // count 4 gives 7, capped to 5, so State becomes 0. Unknown ids are ignored.
            var index = isAddCount ? (_curTasks[taskId].Count + count >= _curTasks[taskId].Info.Quantity
                ? _curTasks[taskId].Info.Quantity
                : _curTasks[taskId].Count + count) : _curTasks[taskId].Count;
            var newInfo = new TaskInfo
            {
                Count = index,
                State = index >= _curTasks[taskId].Info.Quantity ? 0 : 2,
                Info = _curTasks[taskId].Info
            };
            _curTasks[taskId] = newInfo;
        }

        /// <summary>
        /// Reverses the mapping used on entry: State 0 becomes Status true, and any other State
        /// becomes false.
        /// </summary>
        public Dictionary<int, Clientproto.Task> GetMainTaskData()
        {
            var dictionary = new Dictionary<int, Clientproto.Task>();
            foreach (var pair in _curTasks)
            {
                var task = new Clientproto.Task
                {
                    Id = pair.Value.Info.Id,
                    Progress = pair.Value.Count,
                    Status = pair.Value.State == 0
                };
                dictionary.Add(pair.Key, task);
            }

            return dictionary;
        }
        public void SetMainTaskPhotoOffsetAndScale(RectTransform rect,int taskId)
        {
            // Reads the record again through the config reader, so any task id with a record
            // works, not only ids in _taskInfos.
            var info = Singleton<GameApp>.Instance().GetConfigReader().GetRecord<TaskConf_task_Record>("Id", taskId);
            // Icon values are stored in hundredths. Example: IconX 50, IconY -120, IconScale 150
            // give an offset of (0.5, -1.2) added to the base, so (3.3, 14.14), and a scale of
            // 1.5; IconScale 0 or less means scale 1.
            var pos = new Vector2(info.IconX / 100f, info.IconY / 100f);
            var scale = info.IconScale > 0 ? info.IconScale / 100f : 1;
            var localScale = new Vector3(scale, scale, 0);
            var initPos = new Vector2(2.8f, 15.34f);
            initPos += pos;
            rect.anchoredPosition = initPos;
            rect.localScale = localScale;
        }

        public void AddMainHomeTask(List<int> curIds, List<int> addIds, bool isEnterScene = false)
        {
            // Does nothing when curIds is null or addIds is null or empty.
            if (curIds == null || (addIds?.Count ?? 0) <= 0)
            {
                return;
            }

            if (isEnterScene)
            {
                //如果增加的期望任务有前置任务，应该把前置任务放置到第一位
                var pre = FunctionUtils.GetIntValue(64);
                // On scene entry the list is rebuilt from addIds alone, with the configured id 64
                // value moved to the front if it is among them. This also removes it from the
                // caller's addIds.
                curIds.Clear();
                if (addIds.Contains(pre))
                {
                    addIds.Remove(pre);
                    curIds.Add(pre);
                }

                curIds.AddRange(addIds);
            }
            else
            {
                // Otherwise the new ids go before the existing ones in their given order. Example:
                // cur [5, 6], add [7, 8] gives [7, 8, 5, 6].
                curIds.InsertRange(0, addIds);
            }
            CheckMainHomeTask(curIds);
        }

        /// <summary>
        /// 修正MainHomeTasks数据
        /// </summary>
        private void CheckMainHomeTask(List<int> ids)
        {
            // Drops ids that are not current or are finished (State 0); i is stepped back after
            // each removal so the item that shifts into the slot is checked too.
            for (var i = 0; i < ids.Count; i++)
            {
                var taskId = ids[i];
                if (!_curTasks.TryGetValue(taskId, out var state))
                {
                    ids.RemoveAt(i);
                    i--;
                    continue;
                }

                if (state.State != 0) continue;
                ids.RemoveAt(i);
                i--;
            }
        }

        /// <summary>
        /// 增加mainHomeState的数据
        /// 目前已经和mainHome绑死了，其他功能增加任务需要改通知条件
        /// </summary>
        public List<TaskInfo> AddMainHomeState(List<TaskInfo> curList, List<int> addIds, bool isAddNewTask = false,bool isEnterScene = false)
        {
            // Returns null when either list is null; callers must handle that.
            if (curList == null || addIds == null)
            {
                return null;
            }

            if (!isAddNewTask)
            {
                // Without new tasks, only state and progress are refreshed.
                return ChangAddState(curList);
            }

            var index = 0;
            //如果有prefab需要加入到第一位 
            if (isEnterScene)
            {
                var pre = FunctionUtils.GetIntValue(64);
                if (addIds.Contains(pre))
                {
                    // The configured id 64 task is placed first and later inserts go after it; the
                    // loop below skips it because it is already in the list.
                    curList.Insert(0, _curTasks[pre]);
                    index = 1;
                }
            }
            //先判断是否已经存在数据列表中了
            foreach (var add in addIds)
            {
                if (!CheckListHasId(curList, add))
                {
                    // Every insert uses the same index, so later ids end up ahead of earlier ones.
                    // Example: add [7, 8] at index 0 gives [8, 7, ...].
                    curList.Insert(index, _curTasks[add]);
                }
            }

            return ChangAddState(curList);
        }

        private List<TaskInfo> ChangAddState(List<TaskInfo> curList)
        {
            var taskList = new List<TaskInfo>();
            foreach (var task in curList)
            {
                // Each listed task must still be in _curTasks or the indexer throws; finished
                // tasks are left out.
                if (_curTasks[task.Info.Id].State == 0)
                {
                    continue;
                }

                // Builds a fresh entry with the current count and state but keeps the record from
                // the incoming item.
                var value = new TaskInfo
                {
                    Count = _curTasks[task.Info.Id].Count,
                    State = _curTasks[task.Info.Id].State,
                    Info = task.Info
                };
                taskList.Add(value);
            }

            return taskList;
        }

        /// <summary>
        /// Compares by config Id, not by TaskInfo equality, so stale copies of a task still count
        /// as present.
        /// </summary>
        private bool CheckListHasId(List<TaskInfo> list, int id)
        {
            foreach (var info in list)
            {
                if (info.Info.Id == id)
                {
                    return true;
                }
            }

            return false;
        }

        public bool TaskIsComplete(int taskId)
        {
            // Ids that are not current count as not complete.
            if (!_curTasks.TryGetValue(taskId, out var taskInfo))
            {
                return false;
            }

            return taskInfo.State == 0;
        }
    }
}
