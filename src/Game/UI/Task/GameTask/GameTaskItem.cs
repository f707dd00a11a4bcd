/*
 * Shows one game-task row built from the task config record passed as the open context. Progress
 * and received state from GameTaskModule decide which button text, button and finish mark are
 * shown, and the task type decides how the description is formatted. The record's Reward string is
 * parsed into RewardList, which feeds a horizontal layout of goods items. Clicking the button
 * either asks for the task's scene and runs _handle when progress falls short, or dispatches a
 * receive event, plays fly animations, refreshes the row and runs _update; both callbacks come
 * from SetHandler.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Game.UI.Task.DailyTask;
using UnityEngine;
using UnityEngine.UI;
using View = Hotfix.Engine.Views.View;
using vFrame.UI;
using VEngine;
using XlsxConvert.Auto.TaskConf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Task.GameTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/GameTask/Prefabs/GameTaskItem.prefab")]
    public class GameTaskItem : UIItem
    {
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        private readonly GameTaskModule _gameTaskModule = View.GetModule<GameTaskModule>();
        public readonly List<Reward> RewardList = new();
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            // _data must be set before UpdateView reads it, and base.OnOpen runs last.
            _data = (TaskConf_task_Record)context;
            await UpdateView();
            return await base.OnOpen(context);
        }
      
        private async UniTask UpdateView()
        {
            var progress = _gameTaskModule.GetGameTaskProgress(_data.Id);
            // A quantity of 0 or less never counts as finished; e.g. progress 3 with quantity 3 is
            // finished, but progress 0 with quantity 0 is not.
            var isFinish = progress >= _data.Quantity && _data.Quantity > 0;
            TextGoto.gameObject.SetActive(!isFinish);
            TextRecv.gameObject.SetActive(isFinish);
            // Once the reward is received, the button is hidden and the finish mark is shown
            // instead.
            var hasRecv = _gameTaskModule.HasRecvGameTask(_data.Id);
            ButtonToFinish.gameObject.SetActive(!hasRecv);
            ImageFinish.SetActive(hasRecv);
            TextTaskName.text = LocalizationUtils.GetLocalizedText(_data.Name);
            var taskDescribe = LocalizationUtils.GetLocalizedText(_data.Description);
            if (_data.Type == (int)DailyTaskType.ClubJoined)
            {
                // This type shows only the description, with no counter.
                TextTaskDesc.text = "("+taskDescribe+")";
            }
            else if (_data.Type == (int)DailyTaskType.AmusementGridBubble)
            {
                // This type shows the Condition value instead of progress, in green once progress
                // reaches Quantity.
                TextTaskDesc.text = progress >= _data.Quantity
                    ? string.Format("({0}<color=#8eec38>{1}</color>)", taskDescribe, _data.Condition)
                    : string.Format("({0}{1})", taskDescribe, _data.Condition);
            }
            else
            {
                // For example, progress 2 with quantity 5 gives "(desc2/5)", and at 5/5 the
                // progress number is wrapped in the green color tag.
                TextTaskDesc.text = progress >= _data.Quantity
                    ? string.Format("({0}<color=#8eec38>{1}</color>/{2})", taskDescribe, progress, _data.Quantity)
                    : string.Format("({0}{1}/{2})", taskDescribe, progress, _data.Quantity);
            }

            InitLayoutGroup();
        }
        private void InitLayoutGroup()
        {
            RewardList.Clear();
            // Reward holds "|"-separated entries of the form "type_id_count". For example,
            // "1_101_20" gives type 1, id 101 and count 20, and the Reward constructor takes them
            // as type, count, id.
            var rewardStr = _data.Reward.Split('|');
            foreach (var s in rewardStr)
            {
                var reward = s.Split('_');
                // An entry without exactly three parts ends parsing, and the method returns before
                // the layout group is rebuilt. A non-numeric field makes int.Parse throw
                // FormatException.
                if (reward.Length != 3)
                {
                    return;
                }
                var type = int.Parse(reward[0], CultureInfo.InvariantCulture);
                var count = int.Parse(reward[2], CultureInfo.InvariantCulture);
                var id = int.Parse(reward[1], CultureInfo.InvariantCulture);
                RewardList.Add(new Reward(type, count, id));
            }
            LayoutGroup.SetItemEnabledAction(ItemEnabled);
            LayoutGroup.ItemCount = RewardList.Count;
            LayoutGroup.ForceRebuildItems();
        }
        
        public void SetHandler(Func<UniTaskVoid> handle, Action update)
        {
            _handle = handle;
            _update = update;
        }

        [ComponentEvent("ButtonToFinish", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonToFinishClick()
        {
            // This flag blocks re-entry while a click is being handled, and every return path
            // below clears it.
            if (_isClickRecv)
            {
                return;
            }

            // Tasks with a quantity of 0 or less ignore clicks.
            if (_data.Quantity <= 0)
            {
                return;
            }
            var progress = _gameTaskModule.GetGameTaskProgress(_data.Id);
            _isClickRecv = true;
            if (progress < _data.Quantity)
            {
                // The find request carries the task type and the parsed Seek string. _handle runs
                // whether or not Seek was set.
                if (!string.IsNullOrEmpty(_data.Seek))
                {
                    var uIFind = new DailyTaskFindType()
                    {
                        TaskType = _data.Type,
                        FindType = _gameTaskModule.SubSeekString(_data.Seek)
                    };

                    GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskFindScene, uIFind);
                }
                _handle?.Invoke();
                _isClickRecv = false;
                return;
            }
            // If the reward was already received, nothing is dispatched.
            if (_gameTaskModule.HasRecvGameTask(_data.Id))
            {
                _isClickRecv = false;
                return;
            }
            var context = new GameTaskRecvContext(_data, RewardList, _data.Reward);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyTaskRecv, context);
          
            for (var index = 0; index < RewardList.Count; index++)
            {
                var goods = RewardList[index];
                // Goods rewards get no fly animation. The others fly from the Content child at the
                // same index, so the layout's children must follow RewardList order.
                if (goods.RewardType != RewardTypeDef.Goods)
                {
                    var uiPlayEffectEventContext = new
                        UIPlayEffectEventContext(Content.GetChild(index).position, 0);
                    uiPlayEffectEventContext.ResourcesContexts.Add(new ResourcesContext
                        (goods.GetResourceType(), goods.Count));
                    GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UiShowPlayFlyAnim,
                        uiPlayEffectEventContext);
                }
            }
            
            // The flag is cleared before the refresh is awaited. UpdateView re-reads the received
            // state so the button hides, and only then does _update run.
            _isClickRecv = false;
            await UpdateView();
            _update?.Invoke();
        }

        private async UniTaskVoid ItemEnabled(GameTaskGoodsItem item, int index)
        {
            await item.Open(RewardList[index]);
        }

        private TaskConf_task_Record _data;
        private bool _isClickRecv;
        private Func<UniTaskVoid> _handle;
        private Action _update;
        [GameObject("/")]
        public GameObject ClubItem;

        [GameObject("ButtonToFinish")]
        public GameObject ButtonToFinish;

        [Component("ButtonToFinish/Text")]
        public UIText TextGoto;

        [Component("ButtonToFinish/TextRecv")]
        public UIText TextRecv;

        [GameObject("ImageFinish")]
        public GameObject ImageFinish;
        
        [GameObject("ImageBlock")]
        public GameObject ImageBlock;

       
        [Component("TaskDescContent/TextTaskDesc")]
        public UIText TextTaskDesc;

        [Component("TaskDescContent/TextTaskName")]
        public UIText TextTaskName;

        [SubView("HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<GameTaskGoodsItem> LayoutGroup;
        
        [Component("HorizontalScrollView/Viewport/Content")]
        public RectTransform Content;     
    }
}
