/*
 * Keeps theme-island task progress and point-reward states, built once when scene 2 first loads,
 * either from config alone or from saved server data merged with config. Tasks are grouped per
 * theme task id in _themeTasks and rewards in _taskRewards, and one merge-goods trigger per task
 * advances its progress. Every state change is announced through RefreshThemeIslandTaskState so
 * the UI can redraw. GetThemeTaskData turns both maps back into the server message shape, and
 * SetDataByServerData reads that shape on the next load. Other helpers sort tasks for display,
 * parse reward strings, grant rewards with animations, and scroll the reward strip.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using Hotfix.Engine.Views;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Shop;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI;
using Hotfix.Game.UI.ThemeIsland;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;


namespace Hotfix.Game.Modules.Task
{
    /// <summary>
    /// One theme task group: its tasks keyed by task record Id, plus the accumulated points that
    /// unlock point rewards.
    /// </summary>
    public class ThemeTaskContext
    {
        public int ThemeTaskId;
        public Dictionary<int, ThemeTaskInfo> ThemeTaskInfos;
        public int Point;
    }

    public class ThemeTaskInfo
    {
        /// <summary>
        /// Config row that supplies Quantity, the progress target, and Condition, the value passed
        /// to the merge-goods trigger.
        /// </summary>
        public XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTask_Record ThemeTaskConfig;
        public int Progress;
        public int State; //0 已领取 1 完成 2 未完成
    }

    public class ThemeTaskRewardInfo
    {
        /// <summary>
        /// ActivityPoints on this record is the point threshold, and it is also the value saved to
        /// the server once the reward is claimed.
        /// </summary>
        public XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTaskAward_Record ThemeTaskAwardRecord;
        public int State;//0已领取 1可领取 2不可领取
    }

    public class ThemeTaskModule : ModuleBase
    {
        /// <summary>
        /// Only this scene builds the data on first load, and merges count toward tasks only while
        /// this scene is current.
        /// </summary>
        private const int ThemeSceneId = 2;

        /// <summary>
        /// Horizontal step per reward item used by SetRewardContentPos to shift the reward content.
        /// </summary>
        private const float RewardItemWidth = 128.21f;
        
        /// <summary>
        /// Keyed by ThemeTaskID.
        /// </summary>
        private readonly Dictionary<int, ThemeTaskContext> _themeTasks = new Dictionary<int, ThemeTaskContext>();

        /// <summary>
        /// Keyed by task record Id; the entry becomes null once a finished task's trigger is
        /// removed.
        /// </summary>
        private readonly Dictionary<int, IUniversalTrigger> _triggers = new Dictionary<int, IUniversalTrigger>();

        /// <summary>
        /// Reward lists per ThemeTaskID in config traversal order; SetAwardState and
        /// SetRewardContentPos address entries by position in this order.
        /// </summary>
        private readonly Dictionary<int, List<ThemeTaskRewardInfo>> _taskRewards =
            new Dictionary<int, List<ThemeTaskRewardInfo>>();
        
        private readonly IConfigReader _reader = GameApp.Instance().GetConfigReader();

        #region 数据和监听

        //进入游戏
        [Event(EventIdDef.LoadScenePriority40)]
        public void OnEnterGame(IEvent e)
        {
            LoadSceneContext result = e.GetContext() as LoadSceneContext;

            // Later loads of the same scene return here, so the progress held in memory is not
            // rebuilt or reset.
            if (!result.FirstLoad)
            {
                return;
            }

            Clientproto.Scene data = result.Data;

            if (data.SceneId != ThemeSceneId)
            {
                return;
            }

            // Without saved theme task info, every task and reward starts from config at zero;
            // otherwise the saved data is merged with config.
            if (data.ViceIsland?.ThemeTaskInfo == null)
            {
                SetInitThemeTasks();
                
                SetInitRewardInfo();
            }
            else
            {
                SetDataByServerData(data.ViceIsland);
                
                SetRewardInfoByServerData(data.ViceIsland);
            }

            if (result.Data.SceneId == ThemeSceneId)
            {
                // Triggers are registered after the maps are filled because RegisterTrigger walks
                // _themeTasks.
                RegisterTrigger(); 
            }
        }
        

        //初始就绪数据
        private void SetInitThemeTasks()
        {
            // Clearing first lets a repeated call rebuild the map without duplicate-key errors on
            // Add.
            _themeTasks.Clear();

            _reader.TraverseAllRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTask_Record>(s =>
            {
                ThemeTaskInfo info = new ThemeTaskInfo
                {
                    ThemeTaskConfig = s,
                    Progress = 0,
                    State = (int)TaskStateTypeDef.Unfinished
                };
                
                // Records are grouped by ThemeTaskID, and a repeated record Id within a group is
                // skipped, so the first record wins.
                if (_themeTasks.ContainsKey(s.ThemeTaskID))
                {
                    if (!_themeTasks[s.ThemeTaskID].ThemeTaskInfos.ContainsKey(s.Id))
                    {
                        _themeTasks[s.ThemeTaskID].ThemeTaskInfos.Add(s.Id, info);
                    }
                }
                else
                {
                    Dictionary<int, ThemeTaskInfo> dicInfo = new Dictionary<int, ThemeTaskInfo>
                    {
                        {s.Id, info}
                    };

                    ThemeTaskContext context = new ThemeTaskContext
                    {
                        ThemeTaskInfos = dicInfo,
                        ThemeTaskId = s.ThemeTaskID,
                        Point = 0
                    };

                    _themeTasks.Add(s.ThemeTaskID, context);
                }
            });
        }

        //从服务器获取数据
        private void SetDataByServerData(Clientproto.ViceIsland data)
        {
            _themeTasks.Clear();

            // Each saved group becomes a context whose tasks take their progress and finished flag
            // from the save.
            foreach (KeyValuePair<int, ThemeTask> task in data.ThemeTaskInfo)
            {
                if (!_themeTasks.ContainsKey(task.Key))
                {
                    Dictionary<int, ThemeTaskInfo> dicInfo = new Dictionary<int, ThemeTaskInfo>();

                    foreach (Clientproto.Task t in task.Value.TaskList)
                    {
                        // Looks up the config row for the saved task id; its Quantity decides
                        // whether an unfinished task counts as completed.
                        XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTask_Record r = _reader.GetRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTask_Record>("Id", t.Id);

                        // Status true gives Finished; otherwise Progress at or above Quantity
                        // gives Completed. For example, with Quantity 5, Progress 5 and Status
                        // false, the state is Completed.
                        ThemeTaskInfo info = new ThemeTaskInfo
                        {
                            Progress = t.Progress,
                            State = t.Status ? (int) TaskStateTypeDef.Finished : t.Progress >= r.Quantity ? (int) TaskStateTypeDef.Completed : (int) TaskStateTypeDef.Unfinished,
                            ThemeTaskConfig = r
                        };
                        
                        // A task id repeated in one saved list would make Add throw
                        // ArgumentException.
                        dicInfo.Add(t.Id, info);
                    }

                    ThemeTaskContext context = new ThemeTaskContext
                    {
                        ThemeTaskId = task.Value.ThemeTaskId,
                        Point = task.Value.Point,
                        ThemeTaskInfos = dicInfo
                    };

                    _themeTasks.Add(task.Key, context);
                }
            }

            // The second pass adds config tasks missing from the save as fresh Unfinished entries,
            // and whole groups missing from it with Point 0, so tasks added to config also appear
            // for older saves.
            _reader.TraverseAllRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTask_Record>(s =>
            {
                if (_themeTasks.ContainsKey(s.ThemeTaskID))
                {
                    if (!_themeTasks[s.ThemeTaskID].ThemeTaskInfos.ContainsKey(s.Id))
                    {
                        ThemeTaskInfo info = new ThemeTaskInfo
                        {
                            ThemeTaskConfig = s,
                            Progress = 0,
                            State = (int)TaskStateTypeDef.Unfinished
                        };
                        
                        _themeTasks[s.ThemeTaskID].ThemeTaskInfos.Add(s.Id, info);
                    }
                }
                else
                {
                    ThemeTaskInfo info = new ThemeTaskInfo
                    {
                        ThemeTaskConfig = s,
                        Progress = 0,
                        State = (int)TaskStateTypeDef.Unfinished
                    };
                    
                    Dictionary<int, ThemeTaskInfo> dicInfo = new Dictionary<int, ThemeTaskInfo>
                    {
                        {s.Id, info}
                    };

                    ThemeTaskContext context = new ThemeTaskContext
                    {
                        ThemeTaskInfos = dicInfo,
                        ThemeTaskId = s.ThemeTaskID,
                        Point = 0
                    };

                    _themeTasks.Add(s.ThemeTaskID, context);
                }
            });
        }
        
        //获取任务集合
        public ThemeTaskContext GetThemeTaskInfos(int themeTaskId)
        {
            // An unknown id throws KeyNotFoundException; no existence check is made here, unlike
            // in CheckHasAvailableTask.
            return _themeTasks[themeTaskId];
        }

        //获取具体任务的信息
        public ThemeTaskInfo GetThemeTaskInfo(int id)
        {
            // Linear search across all groups; returns the first group's entry for the id, or null
            // when no group has it.
            foreach (KeyValuePair<int, ThemeTaskContext> task in _themeTasks)
            {
                if (task.Value.ThemeTaskInfos.ContainsKey(id))
                {
                    return task.Value.ThemeTaskInfos[id];
                }
            }

            return null;
        }
        
        public void SetThemeTaskInfo(int id, int themeTaskId, int state)
        {
            // Unknown group or task ids are ignored silently, and no refresh event is sent for
            // them.
            if (!_themeTasks.ContainsKey(themeTaskId))
            {
                return;
            }

            if (!_themeTasks[themeTaskId].ThemeTaskInfos.ContainsKey(id))
            {
                return;
            }
            
            _themeTasks[themeTaskId].ThemeTaskInfos[id].State = state;

            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.RefreshThemeIslandTaskState);
        }

        //注册任务监听
        private void RegisterTrigger()
        {
            foreach (KeyValuePair<int, ThemeTaskContext> task in _themeTasks)
            {
                foreach (KeyValuePair<int, ThemeTaskInfo> info in task.Value.ThemeTaskInfos)
                {
                    // One trigger per task, including tasks already Finished; those remove
                    // themselves the first time the callback fires.
                    RegisterTask(info.Key, info.Value.ThemeTaskConfig.Condition, info.Value.ThemeTaskConfig.ThemeTaskID); 
                }
            }
        }

        private void RegisterTask(int id, int condition, int themeTaskId)
        {
            UniversalTriggerModule utm = GetModule<UniversalTriggerModule>();
            SceneModule sceneModule = GetModule<SceneModule>();
            
            // The callback looks the task up in _themeTasks each time it fires, so it always reads
            // the current info rather than a captured copy.
            Action<IUniversalTrigger> actionCallback = trigger =>
            {
                //把已完成的任务关了
                if (_themeTasks[themeTaskId].ThemeTaskInfos[id].State == (int)TaskStateTypeDef.Finished)
                {
                    utm.RemoveTrigger(_triggers[id]);
                    _triggers[id] = null;
                    return;
                }

                // Merges made while another scene is current do not count toward theme tasks.
                if (sceneModule.CurrentSceneId != ThemeSceneId)
                {
                    return;
                }
                
                // Only MergeGoods results advance progress; any other result type is ignored.
                UTRMergeGoods item = trigger.GetResult() as UTRMergeGoods;
                if (item != null)
                {
                    ThemeTaskInfo taskInfo = _themeTasks[themeTaskId].ThemeTaskInfos[id];
                    //滑动中的主题任务数据预处理
                    taskInfo.Progress = item.Count + taskInfo.Progress >= taskInfo.ThemeTaskConfig.Quantity
                        ? taskInfo.ThemeTaskConfig.Quantity
                        : item.Count + taskInfo.Progress;
                    taskInfo.State = taskInfo.Progress >= taskInfo.ThemeTaskConfig.Quantity
                        ? (int) TaskStateTypeDef.Completed
                        : (int) TaskStateTypeDef.Unfinished;
                    
                    GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.RefreshThemeIslandTaskState);
                }
            };
            
            // Assigning through the indexer replaces any handle stored earlier for this task id.
            _triggers[id] = utm.AddTrigger(TriggerTypeDef.MergeGoods, new UTAMergeGoods(condition), actionCallback);
        }

        #endregion

        #region 排序

        //返回排序后的列表和主题任务进度
        public List<ThemeTaskInfo> GetSortThemeTaskInfo(int themeTaskId, out int point)
        {
            // Throws KeyNotFoundException for an unknown theme task id.
            point = _themeTasks[themeTaskId].Point;

            return SortThemeTaskInfo(themeTaskId);
        }

        //排序
        private List<ThemeTaskInfo> SortThemeTaskInfo(int themeTaskId)
        {
            List<ThemeTaskInfo> sortList = new List<ThemeTaskInfo>();
            // index counts the entries placed before the Finished tail, that is, every Completed
            // and Unfinished entry so far.
            int index = 0;
            
            foreach (KeyValuePair<int, ThemeTaskInfo> info in _themeTasks[themeTaskId].ThemeTaskInfos)
            {
                // Completed entries go to the front in reverse enumeration order, Unfinished
                // entries follow in order, and Finished entries go to the end. For example,
                // enumerating A (Unfinished), B (Completed), C (Finished), D (Unfinished) yields
                // B, A, D, C.
                if (info.Value.State == (int)TaskStateTypeDef.Completed)
                {
                    sortList.Insert(0, info.Value);
                    
                    index++;
                }
                else if (info.Value.State == (int)TaskStateTypeDef.Finished)
                {
                    sortList.Add(info.Value);
                }
                else
                {
                    sortList.Insert(index, info.Value);
                    
                    index++;
                }
            }

            return sortList;
        }

        #endregion

        #region 任务事件

        //增加管理者积分
        public void AddPoint(int themeTaskId, int count)
        {
            // Reward states are left unchanged here; SetAllRewardState compares them against Point
            // later.
            _themeTasks[themeTaskId].Point += count;
        }

        #endregion

        #region 任务奖励

        //设置奖励的初始状态
        private void SetInitRewardInfo()
        {
            _taskRewards.Clear();

            // Every reward starts Unclaimed, grouped by ThemeTaskID in config traversal order.
            _reader.TraverseAllRecord<XlsxConvert.Auto.ViceIsland.ViceIsland_ThemeTaskAward_Record>(s =>
            {
                ThemeTaskRewardInfo info = new ThemeTaskRewardInfo
                {
                    ThemeTaskAwardRecord = s,
                    State = (int)TaskRewardStateTypeDef.Unclaimed
                };

                if (_taskRewards.ContainsKey(s.ThemeTaskID))
                {
                    _taskRewards[s.ThemeTaskID].Add(info);
                }
                else
                {
                    List<ThemeTaskRewardInfo> rewards = new List<ThemeTaskRewardInfo> {info};
                    
                    _taskRewards.Add(s.ThemeTaskID, rewards);
                }
            });
        }

        //服务器数据转奖励状态信息
        private void SetRewardInfoByServerData(Clientproto.ViceIsland data)
        {
            _taskRewards.Clear();
            
            // Rewards are rebuilt from config first, so rewards absent from the save keep their
            // initial state.
            SetInitRewardInfo();
            
            foreach (KeyValuePair<int, ThemeTask> task in data.ThemeTaskInfo)
            {
                if (task.Value.PointReward != null)
                {
                    // A saved group id with no reward group in config throws KeyNotFoundException.
                    foreach (ThemeTaskRewardInfo info in _taskRewards[task.Key])
                    {
                        // PointReward lists the thresholds already claimed, which get raw state 0;
                        // any other threshold reached by Point gets 1. For example, with Point 120
                        // and thresholds 50 (saved), 100 and 200, the states become 0, 1 and the
                        // initial state.
                        if (task.Value.PointReward.Contains(info.ThemeTaskAwardRecord.ActivityPoints))
                        {
                            info.State = 0;
                        }
                        else if (task.Value.Point >= info.ThemeTaskAwardRecord.ActivityPoints)
                        {
                            info.State = 1;
                        }
                    }
                }
            }
        }

        //获取主题任务的要领取的奖励
        public List<ThemeTaskRewardInfo> GetAwardList(int themeTaskId)
        {
            // Returns the live list, so changes the caller makes to the entries change this
            // module's state.
            return _taskRewards[themeTaskId];
        }

        //修改奖励状态
        public void SetAwardState(int themeTaskId, int index, int state)
        {
            // index is the position in config order; an index out of range throws
            // ArgumentOutOfRangeException.
            _taskRewards[themeTaskId][index].State = state;
            
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.RefreshThemeIslandTaskState);
        }

        //奖励解析
        public int GetRewardType(string rewardString, out int count, out int id)
        {
            // The string splits on underscores into type, count and id. For example, "2_50_1001"
            // returns 2 with count 50 and id 1001. Fewer than three parts throws, and the
            // invariant culture keeps parsing independent of the device locale.
            string[] values = rewardString.Split('_');

            count = int.Parse(values[1], CultureInfo.InvariantCulture);
            id = int.Parse(values[2], CultureInfo.InvariantCulture);

            return int.Parse(values[0], CultureInfo.InvariantCulture);
        }
        
        //全部领取时设置状态
        public void SetAllRewardState(int themeTaskId)
        {
            int curCount = _themeTasks[themeTaskId].Point;

            foreach (ThemeTaskRewardInfo info in _taskRewards[themeTaskId])
            {
                // Only Unclaimed rewards whose threshold is met move to UnReceived. For example,
                // with Point 150 and thresholds 100 and 200, only the 100 reward changes.
                if (curCount >= info.ThemeTaskAwardRecord.ActivityPoints && info.State == (int) TaskRewardStateTypeDef.Unclaimed)
                {
                    info.State = (int) TaskRewardStateTypeDef.UnReceived;
                }
            }
            
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.RefreshThemeIslandTaskState);
        }


        //播放奖励动画和资源增长
        public void AddResourceAndPlayAnimation(Vector3 pos, Vector3 bubblePos, int type, int count, out ulong bubbleId, List<int> ids = null, bool isCreateBubble = false, ulong existBubbleId = 0)
        {
            // The existing bubble id passes straight through unless a Goods reward creates a new
            // bubble.
            bubbleId = existBubbleId;
            
            switch ((RewardTypeDef)type)
            {
                case RewardTypeDef.Diamond:
                    // Diamond and gold go to the player, while power is added to the scene's
                    // resources.
                    GetModule<PlayerModule>().AddPlayerResources(ResourceType.Diamond, count);
                    
                    PlayNotGoodsAnimation(ResourceType.Diamond, pos, count);
           
                    break;

                case RewardTypeDef.Gold:
                    GetModule<PlayerModule>().AddPlayerResources(ResourceType.Gold, count);
                    
                    PlayNotGoodsAnimation(ResourceType.Gold, pos, count);
             
                    break;

                case RewardTypeDef.Power:
                    GetModule<SceneModule>().AddSceneResources(ResourceType.Power, count);
                    
                    PlayNotGoodsAnimation(ResourceType.Power, pos, count);

                    break;

                case RewardTypeDef.Goods:
                    BubbleModule bubbleModule = GetModule<BubbleModule>();

                    // For goods, an empty bubble may be created at bubblePos first; the ids are
                    // filled in after a delay.
                    if (isCreateBubble)
                    {
                        bubbleId = bubbleModule.CreateBubbleToUI(new List<int>(), bubblePos, -1);
                    }
                    
                    DelaySetBubbleData(bubbleId, ids).Forget();
                    
                    break;
                
                default:
                    // Reward types other than the four handled here throw.
                    throw new ArgumentOutOfRangeException(nameof(type), type, null);
            }
        }

        private void PlayNotGoodsAnimation(ResourceType type, Vector3 pos, int count)
        {
            // Sends one resource entry to the UI so it can play the add effect from pos.
            UIPlayEffectEventContext context = new UIPlayEffectEventContext(pos);

            context.ResourcesContexts.Add(new ResourcesContext(type, count));

            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.UIShowResourcesAdd, context);
        }

        //播放绘制动画（道具的）
        public void PlayGoodsAnimation(Vector3 bubblePos, Vector3 startPos, int goodsId)
        {
            // The icon path comes from the goods id, and the flight runs from startPos to
            // bubblePos.
            string icon = GoodsUtils.GetGoodsResourcesPath(goodsId);
            
            UIMaterialAddEventContext context = new UIMaterialAddEventContext(startPos, bubblePos, icon);
            
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.UIMaterialAdd, context);
        }

        //延迟让动画格子可见
        private async UniTaskVoid DelaySetBubbleData(ulong bubbleId, List<int> ids)
        {
            BubbleModule bubbleModule = GetModule<BubbleModule>();

            // Waits 700 ms on the Update loop; if the module is destroyed first, the token cancels
            // the wait and the bubble data is never reset.
            await UniTask.Delay(700, false, PlayerLoopTiming.Update, GetDestroyToken());
            
            bubbleModule.ResetBubbleData(bubbleId, ids);
        }
        
        //获取存储数据
        public Dictionary<int, ThemeTask> GetThemeTaskData()
        {
            Dictionary<int, ThemeTask> dic = new Dictionary<int, ThemeTask>();
            
            foreach (KeyValuePair<int, ThemeTaskContext> themeTask in _themeTasks)
            {
                if (!dic.ContainsKey(themeTask.Key))
                {
                    ThemeTask t = new ThemeTask
                    {
                        ThemeTaskId = themeTask.Value.ThemeTaskId,
                        Point = themeTask.Value.Point
                    };

                    foreach (KeyValuePair<int, ThemeTaskInfo> task in themeTask.Value.ThemeTaskInfos)
                    {
                        Clientproto.Task taskServer = new Clientproto.Task
                        {
                            Id = task.Key,
                            Progress = task.Value.Progress,
                            Status = task.Value.State == 0 
                        };
                        
                        t.TaskList.Add(taskServer);
                    }
                    
                    dic.Add(themeTask.Key, t);
                }
            }

            foreach (KeyValuePair<int, List<ThemeTaskRewardInfo>> taskReward in _taskRewards)
            {
                foreach (ThemeTaskRewardInfo rewardInfo in taskReward.Value)
                {
                    if (rewardInfo.State == 0)
                    {
                        // Claimed rewards are saved by their ActivityPoints threshold. A reward
                        // group with no matching task group would throw KeyNotFoundException.
                        dic[taskReward.Key].PointReward.Add(rewardInfo.ThemeTaskAwardRecord.ActivityPoints);
                    }
                }
            }

            return dic;
        }

        #endregion
        
        #region 运营展示

        //点击后打开主题岛弹窗
        [Event(SysEventIdDef.ArtworkClickEvent)]
        public async UniTaskVoid OnArtworkClick(IEvent e)
        {
            // The event context must be a boxed int theme task id, or the cast throws.
            int themeTaskId = (int)e.GetContext();

            await View.CreateTopView<ThemeIslandDialog>(GetDestroyToken(), themeTaskId);
        }

        #endregion

        #region 主题任务红点

        //检查是否有可用的任务
        public bool CheckHasAvailableTask(int themeTaskId)
        {
            // Drives the red dot: true when any task is Completed or any reward is UnReceived.
            if (!_themeTasks.ContainsKey(themeTaskId))
            {
                return false;
            }

            foreach (KeyValuePair<int, ThemeTaskInfo> task in _themeTasks[themeTaskId].ThemeTaskInfos)
            {
                if (task.Value.State == (int) TaskStateTypeDef.Completed)
                {
                    return true;
                }
            }

            // The reward list is indexed without a check, so a task group with no rewards in
            // config throws here.
            foreach (ThemeTaskRewardInfo reward in _taskRewards[themeTaskId])
            {
                if (reward.State == (int) TaskRewardStateTypeDef.UnReceived)
                {
                    return true;
                }
            }

            return false;
        }

        public void SetRewardContentPos(RectTransform content, int themeTaskId)
        {
            if (!_taskRewards.ContainsKey(themeTaskId))
            {
                return;
            }

            // pos stays 0 when no reward is UnReceived.
            int pos = 0;

            for (int i = 0; i < _taskRewards[themeTaskId].Count; i++)
            {
                if (_taskRewards[themeTaskId][i].State == (int) TaskRewardStateTypeDef.UnReceived)
                {
                    pos = i;
                    break;
                }
            }

            // The offset is capped at half the count minus one. For example, with 10 rewards and
            // the first UnReceived at index 7, pos becomes 4 and x becomes -4 * RewardItemWidth.
            if (pos >= _taskRewards[themeTaskId].Count / 2 - 1)
            {
                pos = _taskRewards[themeTaskId].Count / 2 - 1;
            }

            float tPos = pos;

            // Only x is shifted; y is kept as it was.
            content.anchoredPosition = new Vector2(-tPos * RewardItemWidth, content.anchoredPosition.y);
        }

        #endregion
    }
}
