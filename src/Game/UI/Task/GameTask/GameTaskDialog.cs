/*
 * Shows the list of game tasks in a vertical scroll view and turns claimed rewards into bubbles
 * that must be collected before the dialog closes. Opening reads the tasks to show from
 * GameTaskModule and binds each visible GameTaskItem. Each item gets callbacks that either close
 * the dialog or rebuild the list. A GameTaskReceived event spawns rewards at BubblePos and records
 * the id of every goods bubble. Each bubble click on a recorded id sends that bubble to the scene
 * and drops the id; when none remain, the dialog plays its exit animation and recycles itself.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Task.DailyTask;
using UnityEngine;
using vFrame.Core.Events;
using XlsxConvert.Auto.TaskConf;
using EventIdDef = Game.Constant.EventIdDef;

namespace Hotfix.Game.UI.Task.GameTask
{
    /// <summary>
    /// Carries one task record together with its value, button index, authority value and bubble
    /// position; the constructor copies each argument into the matching field.
    /// </summary>
    public class WxGameTaskContext
    {
        /// <summary>
        /// 该任务
        /// </summary>
        public TaskConf_task_Record _task;
        /// <summary>
        ///  任务值
        /// </summary>
        public int _taskValue;

        public int _buttonIndex;

        public int _hasAuthority;
        
        public Vector3 _bubblePositon;

        public WxGameTaskContext(TaskConf_task_Record task,int taskValue,int buttonIndex,int hasAuthority,Vector3 bubblePositon)
        {
            this._task = task;
            this._taskValue = taskValue;
            this._buttonIndex = buttonIndex;
            this._hasAuthority = hasAuthority;
            this._bubblePositon = bubblePositon;
        }
    }
    
    /// <summary>
    /// Payload of the GameTaskReceived event: the dialog reads _task for the id to claim and
    /// _reward, the reward string that is turned into bubbles.
    /// </summary>
    public class GameTaskRecvContext
    {
        public List<Reward> _rewardList = new List<Reward>();
        public TaskConf_task_Record _task;

        public string _reward;

        public GameTaskRecvContext(TaskConf_task_Record task, List<Reward> rewardList, string reward)
        {
            this._task = task;
            this._rewardList = rewardList;
            this._reward = reward;
        }
    }
    [Asset("Assets/Bundles/UI/UIView/Task/GameTask/Prefabs/GameTaskDialog.prefab")]
    [UIView("Dialog")]
    public class GameTaskDialog : UIPanel
    {
        #region Fields
        
        [Component("SafeArea/BubblePos")]
        public Transform BubblePos;

        [GameObject("SafeArea/VerticalScrollView")]
        public GameObject ScrollView;

        [SubView("SafeArea/VerticalScrollView/Viewport/Content")]
        public UILayoutGroup<GameTaskItem> Content;

        private bool _isClose;
        /// <summary>
        /// Ids of goods reward bubbles still waiting to be collected; only the keys matter, and
        /// every value stored here is true.
        /// </summary>
        private Dictionary<ulong, bool> _bubbleIdDict = new Dictionary<ulong, bool>();
        /// <summary>
        /// Snapshot of the shown tasks; the indexes the layout group passes to ItemEnabled point
        /// into this list.
        /// </summary>
        private List<TaskConf_task_Record> _taskList = new List<TaskConf_task_Record>();

       
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly GameTaskModule _gameTaskModule = View.GetModule<GameTaskModule>();
        #endregion

        #region Lifecycle

        protected override async UniTask<bool> OnOpen(object context)
        {
            UpdateView();
            await base.OnOpen(context);
            return true;
        }

        private void UpdateView()
        {
            InitLayoutGroup();
        }

        protected override bool OnClose()
        {
            return base.OnClose();
        }
        /// <summary>
        /// The list is replaced before ItemCount is set, so ItemEnabled indexes the same list the
        /// count was taken from.
        /// </summary>
        private void InitLayoutGroup()
        {
            _taskList = _gameTaskModule.GetShowTasks();
            Content.SetItemEnabledAction(ItemEnabled);
            Content.ItemCount = _taskList.Count;
            Content.ForceRebuildItems(true);
        }

        /// <summary>
        /// 每一项进入时的回调
        /// </summary>
        private async UniTaskVoid ItemEnabled(GameTaskItem item, int index)
        {
            await item.Open(_taskList[index]);
            // Handlers are attached after Open finishes; passing UpdateView lets an item trigger a
            // full re-read and rebuild of the task list.
            item.SetHandler(CloseSelf,UpdateView);
        }
        #endregion

        #region Self

        private async UniTaskVoid CloseSelf()
        {
            // The flag makes the close run once, even if the close button, a bubble click and an
            // item all request it.
            if (_isClose)
                return;
            _isClose = true;
            foreach (var id in _bubbleIdDict.Keys)
            {
                View.GetModule<BubbleModule>().MoveBubbleToScene(id);
            }
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi", true);
            // Waits 1000 ms for the exit animation to play before calling Recycle.
            await UniTask.Delay(1000);
            Recycle();
        }
        #endregion
        #region Handler
        
        /// <summary>
        /// Both the "Button" node and the close button route to the same guarded close.
        /// </summary>
        [ComponentEvent("Button", ViewDef.ViewEventType.ButtonClick)]
        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick)]
        public void OnCloseClick()
        {
            CloseSelf().Forget();
        }
        
        [Event(EventIdDef.OnUiBubbleClick)]
        public void OnUiBubbleClick(IEvent e)
        {
            if (e.GetContext() is ulong id)
            {
                if (_bubbleIdDict.ContainsKey(id))
                {
                    View.GetModule<BubbleModule>().MoveBubbleToScene(id);
                    _bubbleIdDict.Remove(id);
                }
            }

            // This runs on every bubble click event, whether or not the id was tracked; an empty
            // set means all recorded goods bubbles have been collected.
            if (_bubbleIdDict.Count <= 0)
            {
                CloseSelf().Forget();
            }
        }

        [Event(EventIdDef.GameTaskReceived)]
        public void OnTaskRecevied(IEvent e)
        {
            var gameTaskRecvContext = e.GetContext() as GameTaskRecvContext;
            // Rewards spawn at the world position of BubblePos and only goods rewards are tracked.
            // For example, a claim of gold plus two goods with different bubble ids records two
            // ids, so two bubble clicks are needed before the dialog closes.
            var rewards = RewardUtils.AddRewardsV2(gameTaskRecvContext._reward, BubblePos.transform.position);
            foreach (var reward in rewards)
            {
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    _bubbleIdDict[reward.BubbleId] = true;
                }
            }

            _gameTaskModule.RecvGameTask(gameTaskRecvContext._task.Id);
        }
        
        #endregion
    }
}
