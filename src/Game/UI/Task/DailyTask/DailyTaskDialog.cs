/*
 * Runs the daily-task dialog. On open it reads the day configuration and the current day from
 * DailyTaskModule, fills the reward row, shows either the task list or the all-finished view, and
 * starts a one-second countdown timer. UpdateDownInfo chooses which label _timeText points to, so
 * it must run before any time text is written. Task rows get a TaskContext and handlers that let
 * them close or refresh the dialog. An all-clear event grants the listed tasks' rewards, plays fly
 * animations and records a bubble id, which closing then sends to the scene.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.UI.Common;
using UnityEngine;
using UnityEngine.UI;
using View = Hotfix.Engine.Views.View;
using vFrame.Core.Events;
using vFrame.UI;
using XlsxConvert.Auto.TaskConf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using static Hotfix.Common.Constant.ViewDef;
using Timer = Hotfix.Engine.Base.Timer.Timer;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskDialog.prefab")]
    [UIView(UILayerNames.DialogLayer, fullScreen: false)]
    public class DailyTaskDialog : UIPanel
    {
        /// <summary>
        /// This is the number of reward slots: the SubView binds Reward1 through Reward5.
        /// </summary>
        private const int MaxDay = 5;
        private readonly DailyTaskModule _dailyTaskModule = View.GetModule<DailyTaskModule>();

        private int _currentDay;
        private Dictionary<int, TaskConf_day_Record> _dayData;
        private long _time;
        private Timer _timer;
        private UIText _timeText;
        private List<TaskInfo> _currentTaskList;

        /// <summary>
        /// Tasks whose Kind equals this value get IsLast false, and every other kind is marked
        /// last.
        /// </summary>
        private const int TaskKindType = 2;
        /// <summary>
        /// Zero means no bubble is recorded. The all-clear event sets it, and both closing and
        /// bubble clicks read it.
        /// </summary>
        private ulong _bubbleId;
        /// <summary>
        /// This guard is cleared on every open, so an instance that was closed earlier can close
        /// again.
        /// </summary>
        private bool _isClose;

        /// <summary>
        /// UpdateView must come before UpdateTime, because UpdateTime writes into the _timeText
        /// label that UpdateView selects.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            UpdateView();
            UpdateTime();
            _isClose = false;
            return true;
        }

        [Component("SafeArea/Time/TextTime1")]
        public UIText TextTime1;

        [Component("SafeArea/BubblePos")]
        public Transform BubblePos;

        [Component("SafeArea/TimeArea/TextTime2")]
        public UIText TextTime2;

        [GameObject("SafeArea/Time")]
        public GameObject TopTime;

        [GameObject("SafeArea/TimeArea")]
        public GameObject UnderTime;

        [SubView("SafeArea/RewardsArea/Rewards/Reward${range}", start: 1, total: MaxDay)]
        public List<DailyTaskRewardGoodsItem> RewardItems;
        
        [GameObject("SafeArea/VerticalScrollView")]
        public GameObject ScrollView;

        [SubView("SafeArea/VerticalScrollView/Viewport/Content")]
        public UILayoutGroup<DailyTaskItem> Content;
   
        private void UpdateView()
        {
            // This method is also called on countdown rollover and, through SetHandler, by task
            // items, so each call rebuilds everything from the module.
            _dayData = _dailyTaskModule.GetTaskDayConfig();
            _currentDay = _dailyTaskModule.GetCurrentDay();
            UpdateTopItem();
            UpdateDownInfo();
            _time = _dailyTaskModule.GetTimeDown();
            _timeText.text = TimeFormatUtils.TimeStampFormatCommon(_time);
        }

        private void UpdateTopItem()
        {
            for (var i = 0; i < RewardItems.Count; i++)
            {
                // _dayData is keyed from 1, so slot i reads day i+1. A missing key throws
                // KeyNotFoundException.
                RewardItems[i].SetData(_dayData[i + 1]);
                RewardItems[i].UpdateView().Forget();
            }
        }

        private void UpdateDownInfo()
        {
            // When the current tasks are finished, the list is hidden and not rebuilt, and the
            // time moves to the lower label.
            var isFinish = _dailyTaskModule.JudgeCurrentFinish();
            if (isFinish)
            {
                UnderTime.SetActive(true);
                TopTime.SetActive(false);
                ScrollView.SetActive(false);
                _timeText = TextTime2;
            }
            else
            {
                ScrollView.SetActive(true);
                TopTime.SetActive(true);
                UnderTime.SetActive(false);
                _timeText = TextTime1;
                InitLayoutGroup();
            }
        }

        private void InitLayoutGroup()
        {
            // ItemEnabled reads _currentTaskList by index, so the list must be assigned before
            // ItemCount is set and the items are rebuilt.
            _currentTaskList = _dailyTaskModule.SortTask();
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
            Content.ItemCount = _currentTaskList.Count;
            Content.ForceRebuildItems();
        }
        
        private async UniTaskVoid ItemEnabled(DailyTaskItem item, int index)
        {
            var context = new TaskContext()
            {
                TaskInfo = _currentTaskList[index],
                Index = index,
                IsLast = !(_currentTaskList[index].Info.Kind == TaskKindType),
                Root = BubblePos
            };
            // Handlers are attached only after the item has finished opening. CloseSelf lets the
            // item close the dialog, and UpdateView lets it reload it.
            await item.Open(context);
            item.SetHandler(CloseSelf, UpdateView);
        }

        private void ItemDisabled(DailyTaskItem item, int index)
        {
        }

        [Event(EventIdDef.OnUiBubbleClick)]
        public void OnUiBubbleClick(IEvent e)
        {
            // Contexts that are not a ulong are ignored. The dialog closes only when the clicked
            // bubble matches the one recorded by the all-clear event.
            var id = e.GetContext();
            if (id is ulong bubbleId)
            {
                if (bubbleId == _bubbleId)
                {
                    CloseSelf().Forget();
                }
            }
        }
        
        [ComponentEvent("SafeArea/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            CloseSelf().Forget();
        }

        [ComponentEvent("Button", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnButtonClick()
        {
            CloseSelf().Forget();
        }
        
        [ComponentEvent("SafeArea/ButtonHelp", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnHelpClick()
        {
            // The popup is tied to this panel's destroy token and is given CloseSelf as its
            // handler.
            var ui = await View.CreateTopView<DailyTaskHelpDialog>(context: null,
                cancellationToken: GetDestroyCancellationToken());
            ui.SetHandler(CloseSelf);
        }
        
        [Event(EventIdDef.ClickAllClear)]
        public void OnClickAllClear(IEvent e)
        {
            // The context is cast directly, so a different type throws InvalidCastException. Each
            // id indexes currentTasks and adds its gold, diamond and exp. Each flag becomes true
            // if any task gave a positive amount; for example, tasks with gold 10 and gold 0 still
            // set isHasGold.
            var context = (DailyTaskAllClearContext)e.GetContext();
            var currentTasks = _dailyTaskModule.GetCurrentTasks();
            var playerModule = View.GetModule<PlayerModule>();
            var sceneModule = View.GetModule<SceneModule>();
            var isHasGold = false;
            var isHasDiamond = false;
            var isHasExp = false;
            foreach (var id in context.Ids)
            {
                playerModule.AddPlayerResources(ResourceType.Gold, currentTasks[id].Info.Gold);
                playerModule.AddPlayerResources(ResourceType.Diamond, currentTasks[id].Info.Diamond);
                sceneModule.AddSceneResources(ResourceType.Exp, currentTasks[id].Info.Exp);
                isHasGold = currentTasks[id].Info.Gold > 0 || isHasGold;
                isHasDiamond = currentTasks[id].Info.Diamond > 0 || isHasDiamond;
                isHasExp = currentTasks[id].Info.Exp > 0 || isHasExp;
            }
            // One animation plays per resource kind rather than per task. The bubble id is kept so
            // that closing moves that bubble to the scene.
            PlayAllAnim(isHasGold, isHasDiamond, isHasExp, context.Item);
            _bubbleId = context.Id;
        }
        
        private void PlayAllAnim(bool isHasGold, bool isHasDiamond, bool isHasExp, Transform transform)
        {
            if (isHasGold)
            {
                // Each kind always flies 5 icons, whatever amount was granted.
                PlayAnim(ResourceType.Gold, 5, transform);
            }

            if (isHasDiamond)
            {
                PlayAnim(ResourceType.Diamond, 5, transform);
            }

            if (isHasExp)
            {
                PlayAnim(ResourceType.Exp, 5, transform);
            }
        }

        private void PlayAnim(ResourceType type, int count, Transform transform)
        {
            var uiPlayEffectEventContext = new
                UIPlayEffectEventContext(transform, 0);
            // A single resource context is added, and the effect starts from the given transform.
            uiPlayEffectEventContext.ResourcesContexts.Add(new ResourcesContext(type, count));
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UiShowPlayFlyAnim,
                uiPlayEffectEventContext);
        }

        /// <summary>
        /// Buttons, bubble clicks, the help popup and task items can all call this; once closing
        /// has begun, later calls return early.
        /// </summary>
        private async UniTaskVoid CloseSelf()
        {
            if (_isClose)
            {
                return;
            }

            _isClose = true;
            if (_bubbleId != 0)
            {
                View.GetModule<BubbleModule>().MoveBubbleToScene(_bubbleId);
            }
            // The timer is cancelled before the delay, so SetTimeDown stops writing to the labels
            // while the exit animation plays.
            RemoveTimer();

            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi", true);

            // Recycle waits 1000 ms counted on the Update loop, which gives the exit animation
            // time to play.
            await UniTask.Delay(1000, delayTiming: PlayerLoopTiming.Update);

            Recycle();
        }

        private void UpdateTime()
        {
            _time = _dailyTaskModule.GetTimeDown();
            _timeText.text = TimeFormatUtils.TimeStampFormatCommon(_time);
            // SetTimeDown is attached with a one-second duration. The handle is kept so that
            // RemoveTimer can cancel it.
            _timer = AttachTimer(duration: 1f, SetTimeDown);
        }

        private void SetTimeDown()
        {
            _time = _dailyTaskModule.GetTimeDown();
            _timeText.text = TimeFormatUtils.TimeStampFormatCommon(_time);
            // If the remaining time is at most one below the maximum countdown, the countdown is
            // back at its top value and the whole view reloads; e.g. with a maximum of 86400, a
            // time of 86399 triggers the reload.
            if (_time >= _dailyTaskModule.GetCountDownMaxTime() - 1)
            {
                UpdateView();
            }
        }

        private void RemoveTimer()
        {
            if (_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }
    }
}
