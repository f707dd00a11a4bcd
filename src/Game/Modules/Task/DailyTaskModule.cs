/*
 * Runs a rotating set of daily tasks. At activation it indexes task and day records from the
 * config reader. Once started by a saved game or by reaching a scene level, it draws a number of
 * distinct task types for the current day, one random task of each, plus that day's summary task.
 * Each current task gets a listener from UniversalTriggerModule that counts matching game events
 * in the task's own scene, and finishing a task adds one to the summary task's progress. A ticking
 * countdown compares server time with the period start; when a full period passes it draws a new
 * set, advancing the day only if every task was claimed, while _currentTasks holds the state that
 * GetDailyTaskData saves and OnEnterScene restores.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Task
{
    public partial class DailyTaskModule : ModuleBase
    {
        /// <summary>
        /// Kind value of the ordinary tasks that are drawn at random; only records of this kind
        /// feed _typeList and _taskInfo, and SortTask puts them ahead of other kinds within each
        /// block.
        /// </summary>
        private const int TaskKindType = 2;

        /// <summary>
        /// Second kind that GetCurrentFinishCount counts together with TaskKindType.
        /// </summary>
        private const int TaskClearType = 3;

        /// <summary>
        /// Day 5 is the last day of the cycle; after it the day rolls back to 1 in
        /// SetTimeAndUpdateCurrentTask.
        /// </summary>
        private const int MaxDay = 5;

        /// <summary>
        /// Held for callers through SetCurrentTaskId and GetCurrentTaskId; the task logic below
        /// does not read it.
        /// </summary>
        private int _currentTaskId;

        /// <summary>
        /// Day of the cycle, 1 to 5 once started; 0 means daily tasks have not started, which
        /// OnSceneLevelChange uses as its cue to begin day 1, and GetLastOneID needs a day that is
        /// present in the day table.
        /// </summary>
        private int _currentDay;

        /// <summary>
        /// Server stamp at which the current task period began; GetTime measures elapsed time from
        /// it, and it moves forward only in whole periods so the schedule keeps its phase.
        /// </summary>
        private long _lastTime;

        /// <summary>
        /// Elapsed time in the current period: set from the server in SetTimeAndUpdateCurrentTask,
        /// then raised by one on each SetTime tick until the next resync.
        /// </summary>
        private long _time;

        /// <summary>
        /// Length of one task period, in the same units as server stamps, since it is compared
        /// against their difference.
        /// </summary>
        private long _countDownInterval;

        /// <summary>
        /// Config reader taken from the GameApp singleton when the module is constructed; all task,
        /// day and goods records come from it.
        /// </summary>
        private readonly IConfigReader _reader = Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Task id to its active listener; a handler sets its entry to null once the task is done,
        /// and RegisterTaskCases removes all of them before registering a new set.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _triggers = new Dictionary<int, IUniversalTrigger>();
        /// <summary>
        /// Kind-2 task records by Id, plus each day's summary record, so SetCurrentTasks can
        /// rebuild any current task from its id.
        /// </summary>
        private readonly Dictionary<int, XlsxConvert.Auto.TaskConf.TaskConf_task_Record> _taskData = new Dictionary<int, XlsxConvert.Auto.TaskConf.TaskConf_task_Record>();
        /// <summary>
        /// Day records keyed by Day; each record's Id names that day's summary task.
        /// </summary>
        private readonly Dictionary<int, XlsxConvert.Auto.TaskConf.TaskConf_day_Record> _taskDay = new Dictionary<int, XlsxConvert.Auto.TaskConf.TaskConf_day_Record>();
        /// <summary>
        /// Kind-2 records grouped by Type, the pool that GetOneRandomInfo draws from.
        /// </summary>
        private readonly Dictionary<int, List<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>> _taskInfo = new Dictionary<int, List<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>>();
        /// <summary>
        /// Distinct Type values among kind-2 records, in first-seen order; UpdateAndGetRandomTasks
        /// draws task types from it.
        /// </summary>
        private readonly List<int> _typeList = new List<int>();
        /// <summary>
        /// Current tasks keyed by task id: the drawn tasks plus the day's summary task. Every view,
        /// sort and save reads from it.
        /// </summary>
        private readonly Dictionary<int, TaskInfo> _currentTasks = new Dictionary<int, TaskInfo>();

        /// <summary>
        /// Supplies the current scene id, which each listener compares with its task's Scene before
        /// counting.
        /// </summary>
        private SceneModule _sceneModule;
        /// <summary>
        /// Builds the lookups in dependency order. Day records come first, because
        /// SetInitTaskDataConfig adds each day's summary record; then task records; then the type
        /// list, which needs _taskData; then the per-type pools, which need _typeList. No tasks are
        /// drawn here; that waits for OnEnterScene or OnSceneLevelChange.
        /// </summary>
        protected override void OnActivate()
        {
            _sceneModule = GetModule<SceneModule>();
            SetInitTaskDayConfig();
            SetInitTaskDataConfig();
            SetInitTaskType();
            SetTaskInfo();
            SetCountDownMaxTime();
        }

        private void SetInitTaskDataConfig()
        {
            _taskData.Clear();

            // Dictionary.Add throws on a repeated Id, so Ids must be unique among kind-2 records;
            // the literal 2 is the same value as TaskKindType.
            _reader.TraverseAllRecord<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>(s =>
            {
                if (s.Kind == 2)
                {
                    _taskData.Add(s.Id, s);
                }
            });
            // Summary records are fetched per day and added only when their Id is not already
            // present, so a summary record that is itself kind 2 does not cause a duplicate-key
            // throw.
            foreach (var day in _taskDay)
            {
                var a = GetTotalTaskInfo(day.Key);
                if (!_taskData.ContainsKey(a.Id))
                {
                    _taskData.Add(a.Id, a);
                }
            }
        }

        private void SetInitTaskDayConfig()
        {
            _taskDay.Clear();

            // Keyed by Day, so two records for the same day would make Add throw.
            _reader.TraverseAllRecord<XlsxConvert.Auto.TaskConf.TaskConf_day_Record>(s =>
            {
                _taskDay.Add(s.Day, s);
            });
        }

        private void SetCountDownMaxTime()
        {
            // Cached here; the countdown and GetCountDownMaxTime both use this copy.
            _countDownInterval = FunctionUtils.GetLongValue(44);
        }

        /// <summary>
        /// 获取倒计时时间
        /// </summary>
        /// <returns></returns>
        public long GetCountDownMaxTime()
        {
            return _countDownInterval;
        }


        /// <summary>
        /// Returns the live dictionary, so changes a caller makes are seen by this module.
        /// </summary>
        public Dictionary<int, XlsxConvert.Auto.TaskConf.TaskConf_day_Record> GetTaskDayConfig()
        {
            return _taskDay;
        }

        public void SetCurrentTaskId(int id)
        {
            _currentTaskId = id;
        }

        public void SetCurrentDay(int day)
        {
            _currentDay = day;
        }

        public int GetCurrentTaskId()
        {
            return _currentTaskId;
        }
        /// <summary>
        /// Resolves a day to its summary task by reading the day record's Id and fetching the task
        /// record with that Id. The day must be a key of _taskDay, because the indexer throws
        /// KeyNotFoundException for an absent day; null is returned only when a stored day record
        /// is null.
        /// </summary>
        public XlsxConvert.Auto.TaskConf.TaskConf_task_Record GetTotalTaskInfo(int day)
        {
            if (_taskDay[day] == null)
            {
                return null;
            }
            return _reader.GetRecord<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>("Id", _taskDay[day].Id);
        }

        public int GetCurrentDay()
        {
            return _currentDay;
        }

        /// <summary>
        /// Records of other kinds, such as summary records, are skipped, so their types are never
        /// drawn as ordinary tasks.
        /// </summary>
        private void SetInitTaskType()
        {
            foreach (var item in _taskData)
            {
                if (!_typeList.Contains(item.Value.Type) && item.Value.Kind == TaskKindType)
                {
                    _typeList.Add(item.Value.Type);
                }
            }
        }

        // 获取当前任务的ids
        private Dictionary<int, TaskInfo> UpdateAndGetRandomTasks(int day)
        {
            // Draws a fresh task set for the day, replacing all progress. The summary record's
            // Quantity does double duty: it is how many distinct types are drawn and, since each
            // finished task adds one to the summary, also the count at which the summary becomes
            // claimable. With Quantity 3 and five types, three different types are chosen, one
            // random task of each is added, and then the summary is added.
            var info = GetTotalTaskInfo(day);
            var ids = new List<int>();
            // Rejection sampling: the loop exits only after Quantity distinct types are drawn, so
            // Quantity must not exceed _typeList.Count; a repeated type is simply drawn again.
            while (true)
            {
                if (ids.Count == info.Quantity)
                {
                    break;
                }
                // Random.Range with int arguments excludes the upper bound, so the index is valid
                // for any non-empty list.
                var random = UnityEngine.Random.Range(0, _typeList.Count);
                if (!ids.Contains(_typeList[random]))
                {
                    ids.Add(_typeList[random]);
                }
            }
            // Cleared only after drawing and then refilled; the old listeners stay registered
            // until RegisterTaskCases below removes them.
            _currentTasks.Clear();
            foreach (var i in ids)
            {
                var taskInfo = new TaskInfo()
                {
                    Info = GetOneRandomInfo(i),
                    State = TaskState.Running,
                    Count = 0,
                };
                // The types are distinct, so their records are distinct and these Adds cannot
                // collide with each other.
                _currentTasks.Add(taskInfo.Info.Id, taskInfo);
            }

            var taskInfo1 = new TaskInfo()
            {
                Info = info,
                State = TaskState.Running,
                Count = 0,
            };
            // The summary task goes in last, with its count at zero.
            _currentTasks.Add(taskInfo1.Info.Id, taskInfo1);
            // Listeners are rebuilt because the old ones watch the previous task ids.
            RegisterTaskCases();
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskUpdateState);

            return _currentTasks;
        }

        /// <summary>
        /// 设置指定任务
        /// </summary>
        public void SetCurrentTasks(int id, int state, int count)
        {
            // Rebuilds the entry from _taskData, so id must be a known task id or the indexer
            // throws. The entry is added if absent and replaced if present, taking the given state
            // and count as they are, with no capping.
            var taskInfo1 = new TaskInfo()
            {
                Info = _taskData[id],
                State = state,
                Count = count,
            };
            _currentTasks[id] = taskInfo1;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskUpdateState);
        }
        /// <summary>
        /// Dictionary<taskId,TaskInfo>
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, TaskInfo> GetCurrentTasks()
        {
            return _currentTasks;
        }
        public void SetCurrentTasks(int id, int state, bool isAddOne = false)
        {
            // Reads the existing entry, so id must already be current. The count goes up by one
            // only when isAddOne is set, with no cap at Quantity, and the state is whatever the
            // caller passes.
            var count = isAddOne ? _currentTasks[id].Count + 1 : _currentTasks[id].Count;
            var taskInfo1 = new TaskInfo()
            {
                Info = _taskData[id],
                State = state,
                Count = count
            };
            _currentTasks[id] = taskInfo1;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskUpdateState);
        }

        public void SetCurrentTasks(int id, bool isAdd = false, int count = 0)
        {
            // Unlike the other overloads, this one ignores an id that is not current.
            if (!_currentTasks.ContainsKey(id))
            {
                return;
            }
            // With isAdd, the count grows by count but is capped at Quantity; without it, the
            // count is kept. With Quantity 5, count 4 and an add of 3, the sum 7 is capped to 5.
            var taskInfo1 = new TaskInfo()
            {
                Info = _taskData[id],
                Count = isAdd ? _currentTasks[id].Count + count >= _currentTasks[id].Info.Quantity ? _currentTasks[id].Info.Quantity : (_currentTasks[id].Count + count) : _currentTasks[id].Count
            };
            // Once the target is met, the state moves one step: Running becomes FinishAndCanGet
            // and FinishAndCanGet becomes Get. Calling with isAdd false on a claimable task
            // therefore marks it claimed. Below the target the state is kept, and in the example
            // above the Running task becomes claimable.
            if (taskInfo1.Count >= _currentTasks[id].Info.Quantity && _currentTasks[id].State == TaskState.Running)
            {
                taskInfo1.State = TaskState.FinishAndCanGet;
            }
            else if (taskInfo1.Count >= _currentTasks[id].Info.Quantity && _currentTasks[id].State == TaskState.FinishAndCanGet)
            {
                taskInfo1.State = TaskState.Get;
            }
            else
            {
                taskInfo1.State = _currentTasks[id].State;
            }
            _currentTasks[id] = taskInfo1;
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskUpdateState);
        }
        
        /// <summary>
        /// 设置_taskInfoDictionary信息
        /// </summary>
        private void SetTaskInfo()
        {
            // Each pool holds at least one record, because every type in _typeList came from a
            // kind-2 record; GetOneRandomInfo relies on that.
            foreach (var type in _typeList)
            {
                var list = new List<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>();
                foreach (var item in _taskData)
                {
                    if (item.Value.Type == type && item.Value.Kind == TaskKindType)
                        list.Add(item.Value);
                }
                _taskInfo.Add(type, list);
            }
        }

        private XlsxConvert.Auto.TaskConf.TaskConf_task_Record GetOneRandomInfo(int type)
        {
            // Uniform pick within the type's pool; the type must be one taken from _typeList.
            var random = UnityEngine.Random.Range(0, _taskInfo[type].Count);
            return _taskInfo[type][random];
        }

        /// <summary>
        /// 判断当前task是否全部完成
        /// </summary>
        public bool JudgeCurrentFinish()
        {
            // Any task still Running or waiting to be claimed means not finished. With every task
            // in Get, or with no tasks at all, the result is true. SetTimeAndUpdateCurrentTask
            // uses this to decide whether the day advances.
            foreach (var IDToState in _currentTasks)
            {
                if (IDToState.Value.State == TaskState.FinishAndCanGet ||
                                 IDToState.Value.State == TaskState.Running)
                {
                    return false;
                }
            }

            return true;
        }
        /// <summary>
        /// 判断当前是否存在可以领取的
        /// </summary>
        public bool JudgeCurrentAvailable()
        {
            // Returns true as soon as one task is waiting to be claimed.
            foreach (var idToState in _currentTasks)
            {
                if (idToState.Value.State == TaskState.FinishAndCanGet)
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 获得天数，未全部领取之前为前一天
        /// </summary>
        public int GetFinishDay()
        {
            // Day 3 with an unclaimed task gives 2; on day 1 the same case gives 0.
            if (JudgeCurrentFinish())
            {
                return _currentDay;
            }
            else
            {
                return _currentDay - 1;
            }
        }


        public long GetTime()
        {
            // Server stamp now minus the period start. After a long absence this can span several
            // periods, which SetTimeAndUpdateCurrentTask folds into whole steps.
            return Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp() - _lastTime;
        }

        public void SetLastTime(long time)
        {
            _lastTime = time;
        }

        public long GetLastTime()
        {
            return _lastTime;
        }

        public List<TaskInfo> GetCurrentList()
        {
            // Copies the values into a new list in dictionary order, so callers can change the
            // list without touching _currentTasks.
            var result = new List<TaskInfo>();
            foreach(var item in _currentTasks)
            {
                result.Add(item.Value);
            }
            return result;
        }

        /// <summary>
        /// 进入场景（场景中）
        /// </summary>
        [Event(EventIdDef.EnterGameAfter)]
        public void OnEnterScene(vFrame.Core.Events.IEvent e)
        {
            // The context is cast with as, so it must be an EnterGameContext carrying
            // Scene.DayTask.
            var context = e.GetContext() as EnterGameContext;
            var data = context.Data;   
            var day = data.Scene.DayTask.Day;
            // A saved day of 0 means daily tasks never started for this save, so nothing is
            // restored and no countdown starts; OnSceneLevelChange starts them later.
            if (day == 0)
            {
                return;
            }
            else
            {
                SetCurrentDay(day);
                // Saved tasks replace the current set exactly and keep their ids; no new tasks are
                // drawn.
                _currentTasks.Clear();
                foreach (var item in data.Scene.DayTask.Tasks)
                {
                    // Each saved id is looked up in config, and the record must exist because its
                    // Quantity is read.
                    var infos = _reader.GetRecord<XlsxConvert.Auto.TaskConf.TaskConf_task_Record>("Id", item.Value.Id);
                    // State is rebuilt from two saved facts. A claimed task maps to Get; otherwise
                    // progress at or above Quantity gives FinishAndCanGet, and progress below it
                    // gives Running. Progress 3 of Quantity 3, not claimed, comes back as
                    // FinishAndCanGet. This mirrors GetDailyTaskData, which saves only progress
                    // and a claimed flag.
                    var taskInfo = new TaskInfo()
                    {
                        Info = infos,
                        Count = item.Value.Progress,
                        State = item.Value.Status ? TaskState.Get : (item.Value.Progress >= infos.Quantity ? TaskState.FinishAndCanGet : TaskState.Running)
                    };
                    _currentTasks.Add(item.Value.Id, taskInfo);
                }
                // The saved period start must be in place before the time check below, which
                // measures elapsed time from it.
                SetLastTime(data.Scene.DayTask.UpdateTime);
                RegisterTaskCases();
                // Catches up on time spent away: if a full period passed since the save, a new set
                // is drawn at once.
                SetTimeAndUpdateCurrentTask();
                // Started only after the state is restored, so the first tick counts on from the
                // synced elapsed time.
                StartTimeDown();
            }
        }

        /// <summary>
        /// 进入场景（建造场景）
        /// </summary>
        /// <param name="e"></param>
        [Event(EventIdDef.SceneLevelChange)]
        public void OnSceneLevelChange(vFrame.Core.Events.IEvent e)
        {
            // The context is a boxed tuple of three ints, and only the new level is used.
            var (oldLevel, newLevel, _) = ((int, int, int))e.GetContext();
            // Events below the threshold level read through FunctionUtils are ignored.
            if (newLevel < FunctionUtils.GetIntValue(51)) return;
            // Starts daily tasks only once. If a day is already set, by a save or by an earlier
            // start, everything is left as it is.
            if (_currentDay == 0)
            {
                SetCurrentDay(1);
                // Drawing day 1's set already registers listeners; the RegisterTaskCases call
                // below removes those and registers the same tasks again.
                UpdateAndGetRandomTasks(1);
                // The period starts now, so the time check below normally finds less than a period
                // elapsed and keeps this set.
                SetLastTime(Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp());
                RegisterTaskCases();
                SetTimeAndUpdateCurrentTask();
                StartTimeDown();
            }
        }

        /// <summary>
        /// 进度条进度，每日任务中除物品以外的进度
        /// </summary>
        /// <returns></returns>
        public int GetCurrentFinishCount()
        {
            // Counts tasks past Running, that is claimable or claimed, whose kind is TaskKindType
            // or TaskClearType; other kinds never count. Three kind-2 tasks with two finished,
            // plus a running kind-3 task, give 2.
            var result = 0;
            foreach (var item in _currentTasks)
            {
                var info = item.Value;
                if (info.State == TaskState.Running) continue;
                if (info.Info.Kind == TaskKindType || info.Info.Kind == TaskClearType)
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        ///获得当前任务
        /// </summary>
        /// <returns></returns>
        public int GetCurrentTaskCount()
        {
            // Gives 0 when there are no current tasks, as before any start.
            return _currentTasks?.Count ?? 0;
        }

        /// <summary>
        /// 开启每秒执行任务
        /// </summary>
        private void StartTimeDown()
        {
            // Registers SetTime with ModuleBase.LoopCall. Both start paths call this only after
            // the task state and period start are set.
            LoopCall(1, SetTime, false);
        }

        private void SetTime()
        {
            // Local tick between server resyncs; it does not read the server stamp.
            _time++;
            // When the local count reaches the period length, the module resyncs with the server.
            // If the local ticks ran ahead, the resync just resets _time to the true elapsed
            // value, without a rollover.
            if (_countDownInterval - _time <= 0)
            {
                SetTimeAndUpdateCurrentTask();
            }
        }

        public long GetTimeDown()
        {
            // Remaining time by the tick count: with a period of 100 and _time at 30, this gives
            // 70.
            return _countDownInterval - _time;
        }

        void SetTimeAndUpdateCurrentTask()
        {
            // Resyncs _time with the server before any decision is made.
            _time = GetTime();
            if (_time >= _countDownInterval)
            {
                // Moves the period start forward by whole periods only, so the schedule keeps its
                // phase. With a period of 100 and 250 elapsed, 250 / 100 is 2, so the start
                // advances by 200 and 50 remains elapsed.
                _lastTime += _countDownInterval * (_time / _countDownInterval);
                var currentFinish = JudgeCurrentFinish();
                // The day advances at most once, however many periods passed, and only if every
                // task was claimed; after day 5 it wraps to 1. Otherwise the same day is drawn
                // again, with new tasks and the old progress lost.
                _currentDay = currentFinish ? (_currentDay + 1 > 5 ? 1 : (_currentDay + 1)) : _currentDay;
                UpdateAndGetRandomTasks(_currentDay);
                // Recomputed from the moved start, so _time and GetTimeDown reflect the new
                // period.
                _time = GetTime();
            }
        }

        /// <summary>
        /// 获得图片
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string GetGoodsImage(int id)
        {
            // The goods record must exist; its Resource string is returned as it is.
            var config = _reader.GetRecord<XlsxConvert.Auto.GoodsConf.GoodsConf_Goods_Record>("Id", id);
            return config.Resource;
        }

        public int SubGoodsInfo(string info, out int count)
        {
            // Splits on '_' and expects at least three fields: field 1 is the count and field 2
            // the goods id, and field 0 is ignored. An input such as a_4_1001 gives count 4 and
            // returns 1001. int.Parse throws on a non-numeric field.
            var infoString = info.Split('_');
            count = int.Parse(infoString[1]);
            return int.Parse(infoString[2]);
        }

        public int SubGoodsInfo(string info)
        {
            // Same parse without the count, so only field 2 must be numeric.
            var infoString = info.Split('_');
            return int.Parse(infoString[2]);
        }

        public int GetLastOneID()
        {
            // The day record's Id is the summary task's id, which the handlers and CompleteTask
            // pass to SetCurrentTasks to add one to its progress.
            var id = _taskDay[_currentDay].Id;
            return id;
        }

        private void RegisterTaskCases()
        {
            // Listeners from the previous set are removed first, so old task ids stop counting and
            // no task is registered twice.
            if (_triggers.Count > 0)
            {
                var trigger = GetModule<UniversalTriggerModule>();
                foreach (var item in _triggers)
                {
                    trigger.RemoveTrigger(item.Value);
                }
                _triggers.Clear();
            }
            // Registers each task by its Type, with the record's Condition as the trigger
            // argument; types with no case in RegisterTask get no listener.
            foreach(var item in _currentTasks)
            {
                RegisterTask(item.Value.Info.Type, item.Key, item.Value.Info.Condition);
            }
        }

        public bool CompleteTask(int id)
        {
            // An id outside the current set returns false and nothing changes.
            if (!_currentTasks.TryGetValue(id, out var task))
            {
                return false;
            }
            var trigger = GetModule<UniversalTriggerModule>();
            // Removing the listener first stops further events from counting this task.
            if (_triggers.TryGetValue(id,out IUniversalTrigger universalTrigger))
            {
                trigger.RemoveTrigger(universalTrigger);
                _triggers.Remove(id);
            }
            // The count is set on the existing TaskInfo object and a running task becomes
            // claimable; only the summary task update below dispatches event 1180.
            task.Count = task.Info.Quantity;
            if (task.State == TaskState.Running)
            {
                task.State = TaskState.FinishAndCanGet;
            }
            // Completing any task adds one to the day's summary, capped at its Quantity.
            var lastOneID = GetLastOneID();
            SetCurrentTasks(lastOneID,true,1);
            return true;
        }
        /// <summary>
        /// 根据方法注册任务监听
        /// </summary>
        /// <param name="type"></param>
        private void RegisterTask(int type, int id, int condition)
        {
            // Every case follows one pattern. Events are ignored while the task's Scene differs
            // from the current scene. A task already at Quantity only drops its listener.
            // Otherwise progress is added, and on reaching Quantity the handler adds one to the
            // summary task and drops the listener. Each handler reads _currentTasks[id] when an
            // event arrives, not when it is registered.
            var trigger = GetModule<UniversalTriggerModule>();
            switch (type)
            {
                case 1:
                    // Type 1 counts merge events filtered by the task's Condition, one per event.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(condition),
                        async (t, token) =>
                        {
                            // Events from another scene are ignored and leave the listener in
                            // place.
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            // A task already at its target, for instance through CompleteTask or a
                            // restored save, only drops its listener here and does not add to the
                            // summary again.
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                // The key stays in _triggers with a null value until
                                // RegisterTaskCases clears the map.
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                // Adds one; SetCurrentTasks caps the count at Quantity and turns
                                // Running into FinishAndCanGet when the target is reached.
                                SetCurrentTasks(id, true, 1);
                            }

                            // Runs once per task, because the listener is removed in the same
                            // step. With a summary Quantity of 3, the third completed task brings
                            // the summary to 3 and makes it claimable.
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }

                        });
                    break;
                case 2:
                    // Type 2 counts Merge5Goods events filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.Merge5Goods, new UTAMerge5Goods(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 3:
                    // Type 3 takes no filter argument, so every completed order counts.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.CompleteAnyOrders, UniversalTriggerArgs.Empty,
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            } 
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 4:
                    // Type 4 counts purchases filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.PurchaseItems, new UTAPurchaseItems(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 5:
                    // Type 5 watches gold spending. Condition is not used, and progress grows by
                    // the amount spent rather than by one.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Gold),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }

                            // Only results of type UTRConsumeResource count; any other result
                            // leaves progress unchanged.
                            if (t.GetResult() is UTRConsumeResource result)
                            {
                                var addCount = result.DeltaValue;
                                if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                                {
                                    // SetCurrentTasks caps the amount: with Quantity 500 and
                                    // progress 450, a spend of 120 gives 500 and a claimable task.
                                    SetCurrentTasks(id, true, addCount);
                                }

                                if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                                {
                                    var taskid = GetLastOneID();
                                    SetCurrentTasks(taskid, true, 1);
                                    trigger.RemoveTrigger(_triggers[id]);
                                    _triggers[id] = null;
                                }
                            }
                        });
                    break;
                case 7:
                    // Type 7 counts any area activation, with no filter.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.ActiveAnyArea, UniversalTriggerArgs.Empty,
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 8:
                    // Type 8 counts felled resource trees filtered by Condition; type 14 below
                    // registers the same trigger and argument.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.FellingResourceTree, new UTAFellingResourceTree(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 9:
                    // Type 9 counts opened boxes filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.OpenBox, new UTAOpenBox(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 10:
                    // Type 10 counts collected materials filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.CollectMaterials, new UTACollectMaterials(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 11:
                    // Type 11 counts worker use filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.UseWorker, new UTAUseWorker(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 12:
                    // Type 12 counts newly obtained goods filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.GetNewGoods, new UTAGetNewGoods(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 13:
                    // Type 13 counts castle use filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.UseCastle, new UTAUseCastle(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 14:
                    // Same trigger and argument as type 8, registered under type 14.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.FellingResourceTree, new UTAFellingResourceTree(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }
                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                case 15:
                    // Type 15 mirrors type 5 for diamond spending and adds the amount spent.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.ConsumeResource, new UTAConsumeResource(ResourceType.Diamond),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }

                            if (t.GetResult() is UTRConsumeResource result)
                            {
                                var addCount = result.DeltaValue;
                                if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                                {
                                    SetCurrentTasks(id, true, addCount);
                                }

                                if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                                {
                                    var taskid = GetLastOneID();
                                    SetCurrentTasks(taskid, true, 1);
                                    trigger.RemoveTrigger(_triggers[id]);
                                    _triggers[id] = null;
                                }
                            }

                        });
                    break;
                case 16:
                    // Type 16 counts completed builds filtered by Condition.
                    _triggers[id] = trigger.AddTrigger(TriggerTypeDef.CompleteBuildGoods, new UTACompleteBuildGoods(condition),
                        async (t, token) =>
                        {
                            if (_currentTasks[id].Info.Scene != _sceneModule.CurrentSceneId)
                            {
                                return;
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                                return;
                            }
                            if (_currentTasks[id].Count < _currentTasks[id].Info.Quantity)
                            {
                                SetCurrentTasks(id, true, 1);
                            }

                            if (_currentTasks[id].Count >= _currentTasks[id].Info.Quantity)
                            {
                                var taskid = GetLastOneID();
                                SetCurrentTasks(taskid, true, 1);
                                trigger.RemoveTrigger(_triggers[id]);
                                _triggers[id] = null;
                            }
                        });
                    break;
                // Types without a case, including 6, get no listener, so such a task progresses
                // only through CompleteTask or SetCurrentTasks.
                default:
                    break;
            }
        }


        /// <summary>
        /// 任务Sort 首先完成但没领取的->没完成的->完成领取的，每块内商业任务在前其他在后
        /// </summary>
        public List<TaskInfo> SortTask()
        {
            // Three passes build three blocks: claimable, then running, then claimed. Tasks in any
            // other state are left out.
            var taskSort = new List<TaskInfo>();

            // One flag per block, set when a task of another kind is found in that block.
            bool[] isOtherTask = new bool[3];

            // Shared across the passes. Each block appends the last other-kind task seen in it, so
            // if a block holds several such tasks, only the last in dictionary order is kept. With
            // one summary task per day, this puts the summary at the end of its block.
            TaskInfo info = new TaskInfo();
            foreach (var item in _currentTasks)
            {
                // Kind-2 tasks are added in dictionary order as they are met.
                if (item.Value.State == TaskState.FinishAndCanGet && item.Value.Info.Kind == TaskKindType)
                {
                    taskSort.Add(item.Value);
                }

                if (item.Value.Info.Kind != TaskKindType && item.Value.State == TaskState.FinishAndCanGet)
                {
                    isOtherTask[0] = true;
                    info = item.Value;
                }
            }

            // The other-kind task goes after the kind-2 tasks of the same block.
            if (isOtherTask[0])
            {
                taskSort.Add(info);
            }

            // Second pass collects the running tasks, kind-2 first.
            foreach (var item in _currentTasks)
            {
                if (item.Value.State == TaskState.Running && item.Value.Info.Kind == TaskKindType)
                {
                    taskSort.Add(item.Value);
                }

                if (item.Value.Info.Kind != TaskKindType && item.Value.State == TaskState.Running)
                {
                    isOtherTask[1] = true;
                    info = item.Value;
                }
            }

            if (isOtherTask[1])
            {
                taskSort.Add(info);
            }

            // Third pass collects the claimed tasks, kind-2 first.
            foreach (var item in _currentTasks)
            {
                if (item.Value.State == TaskState.Get && item.Value.Info.Kind == TaskKindType)
                {
                    taskSort.Add(item.Value);
                }

                if (item.Value.Info.Kind != TaskKindType && item.Value.State == TaskState.Get)
                {
                    isOtherTask[2] = true;
                    info = item.Value;
                }
            }

            if (isOtherTask[2])
            {
                taskSort.Add(info);
            }
            return taskSort;
        }

        public DayTask GetDailyTaskData()
        {
            // Snapshot for saving: the day, the period start, and each task's progress with a
            // claimed flag. Claimable versus running is not stored; OnEnterScene derives it from
            // progress against Quantity.
            var dayTask = new DayTask
            {
                Day = _currentDay
                , UpdateTime = _lastTime
            };
            foreach (var item in _currentTasks)
            {
                var task = new Clientproto.Task
                {
                    Id = item.Key,
                    Progress = item.Value.Count,
                    Status = item.Value.State == TaskState.Get,
                };

                // Keys come from _currentTasks, so each id appears once.
                dayTask.Tasks.Add(item.Key, task);
            }
            return dayTask;
        }


        /// <summary>
        /// 获得地址 
        /// </summary>
        public string GetPath(string path)
        {
            // Returns the argument unchanged.
            return path;
        }

        /// <summary>
        /// 截取
        /// </summary>
        /// <param name="seekString"></param>
        public List<int> SubSeekString(string seekString)
        {
            var seek = new List<int>();
            // With a '|' every piece is parsed as a whole number, so "3|7|12" gives [3, 7, 12]. A
            // piece such as "1.5", or an empty piece, throws FormatException.
            if (seekString.Contains('|'))
            {
                var tar = seekString.Split('|');

                foreach (var item in tar)
                {
                    // Invariant culture makes parsing the same on every device locale.
                    var value = int.Parse(item,System.Globalization.CultureInfo.InvariantCulture);
                    seek.Add(value);
                }
            }
            else
            {
                int num;
                // A single value goes through float and is truncated toward zero: "2.9" gives [2],
                // and an empty string gives [0].
                if (seekString == "")
                {
                    num = (int)float.Parse("0", System.Globalization.CultureInfo.InvariantCulture);
                }
                else
                {
                    num = (int)float.Parse(seekString, System.Globalization.CultureInfo.InvariantCulture);
                }
                seek.Add(num);
            }
            return seek;
        }


    }
}
