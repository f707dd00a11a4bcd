/*
 * Shows the task list and the reward track for one theme, whose id arrives as the open context,
 * along with the theme's current point total. OnOpen hooks up item callbacks on both layout
 * groups, then UpdateView reads sorted tasks, the point total and the award list from
 * ThemeTaskModule and rebuilds both lists. Items get UpdateView as a callback, so claiming
 * something refreshes the whole dialog. Reward clicks collect goods ids and send resources toward
 * a bubble whose id is kept in _bubbleId. Closing moves that bubble into the scene, plays the hide
 * animation and recycles the dialog.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using static Game.Constant.EventIdDef;

namespace Hotfix.Game.UI.ThemeIsland
{
    [Asset("Assets/Bundles/UI/UIView/ThemeIsLand/Prefabs/ThemeIslandDialog.prefab")]
    [UIView("Dialog")]
    public class ThemeIslandDialog : UIPanel
    {
        private const int NormalFontSize = 24;
        private const int BigFontSize = 30;

        /// <summary>
        /// Fetched once when the dialog is constructed and shared by every data read and reward
        /// call below.
        /// </summary>
        private readonly ThemeTaskModule _themeTaskModule = View.GetModule<ThemeTaskModule>();

        private int _id;
        private List<ThemeTaskInfo> _data;
        /// <summary>
        /// Point total from before the latest refresh, used as the start value of the count-up
        /// tween in OnAddPoint.
        /// </summary>
        private int _oldPoint;
        private int _point;
        private List<ThemeTaskRewardInfo> _rewardData;
        /// <summary>
        /// Zero means no bubble exists yet. It is written through the out parameter in
        /// OnClickThemeReward and read by CloseSelf and OnUiBubbleClick.
        /// </summary>
        private ulong _bubbleId;

        private Tween _addTween;

        /// <summary>
        /// Grows with each reward click, one entry per unit of the reward count, and is passed
        /// whole to the module.
        /// </summary>
        private readonly List<int> _goodsIds = new List<int>();
        /// <summary>
        /// Stops CloseSelf from running twice when several close triggers fire.
        /// </summary>
        private bool _isClose;

        [Component("SafeArea/ImageTitle/TextTitle")]
        public UIText TextTitle;

        [Component("SafeArea/CurrentScore/TextNumber")]
        public UIText TextNumber;

        [Component("SafeArea/BubblePos")]
        public Transform BubblePos;

        [Component("SafeArea/CurrentScore")]
        public RectTransform CurrentScore;

        [Component("SafeArea/CurrentScore/ImageScore")]
        public Transform ImageScore;

        [SubView("SafeArea/SliderScrollView/Viewport/Content")]
        public UILayoutGroup<ThemeSliderItem> RewardContent;

        [Component("SafeArea/SliderScrollView/Viewport/Content")]
        public RectTransform RectRewardContent;

        [SubView("SafeArea/GridScrollView/Viewport/Content")]
        public UILayoutGroup<ThemeIslandItem> Content;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int; any other type throws an InvalidCastException here.
            _id = (int) context;
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
            RewardContent.SetItemEnabledAction(RewardItemEnabled);
            RewardContent.SetItemDisabledAction(RewardItemDisabled);
            // Settles the score panel's layout before the items are filled, so the ImageScore
            // position handed to them in ItemEnabled reflects the final layout.
            LayoutRebuilder.ForceRebuildLayoutImmediate(CurrentScore);
            // Passing false writes the point total straight to the text, with no animation.
            UpdateView(false);
            return true;
        }

        protected override bool OnClose()
        {
            _addTween?.Kill();
            return base.OnClose();
        }

        private void UpdateView(bool playAddAni)
        {
            // Keep the previous total before it is overwritten, so a later tween can count from
            // old to new.
            _oldPoint = _point;
            _data = _themeTaskModule.GetSortThemeTaskInfo(_id, out _point);
            _rewardData = _themeTaskModule.GetAwardList(_id);
            UpdateTopInfo(playAddAni);
            SetInitLayout();
            _themeTaskModule.SetRewardContentPos(RectRewardContent, _id);
        }

        private void UpdateTopInfo(bool playAddAni)
        {
            // The title comes from the first task, so the theme must have at least one task or
            // this index throws.
            TextTitle.text = LocalizationUtils.GetLocalizedText(_data[0].ThemeTaskConfig.Name);
            // When animating, the text stays at the old value; OnAddPoint's tween moves it to
            // _point.
            if (!playAddAni)
            {
                TextNumber.text = _point.ToString();
            }

            SetInitRewardLayout();
        }

        private void SetTextNumber(int point)
        {
            TextNumber.text = point.ToString();
        }

        private void SetInitRewardLayout()
        {
            RewardContent.ItemCount = _rewardData.Count;
            RewardContent.ForceRebuildItems(false);
        }

        private async UniTaskVoid RewardItemEnabled(ThemeSliderItem item, int index)
        {
            // With award thresholds 10, 20 and 30: index 0 gets PrePoint 0 and NextPoint 20, index
            // 1 gets 10 and 30, and the last index gets 20 and reuses its own 30 as NextPoint.
            var context = new ThemeRewardContext
            {
                PrePoint = index <= 0 ? 0 : _rewardData[index - 1].ThemeTaskAwardRecord.ActivityPoints,
                NextPoint = index >= _rewardData.Count - 1
                    ? _rewardData[index].ThemeTaskAwardRecord.ActivityPoints
                    : _rewardData[index + 1].ThemeTaskAwardRecord.ActivityPoints,
                Point = _point,
                Config = _rewardData[index].ThemeTaskAwardRecord,
                Index = index,
                IsFirst = index <= 0,
                IsLast = index >= _rewardData.Count - 1,
            };
            // Claiming a reward in the slider item refreshes the whole dialog through this
            // callback.
            item.SetHandler(UpdateView);
            await item.Open(context);
        }

        private void RewardItemDisabled(ThemeSliderItem item, int index)
        {
        }

        private void SetInitLayout()
        {
            Content.ItemCount = _data.Count;
            Content.ForceRebuildItems(false);
        }
        

        private async UniTaskVoid ItemEnabled(ThemeIslandItem item, int index)
        {
            await item.Open(_data[index]);
            // ImageScore's world position is where the item's flying material ends; the handler is
            // set only after Open finishes.
            item.SetHandler(ImageScore.position, UpdateView, CloseSelf);
        }

        private void ItemDisabled(ThemeIslandItem item, int index)
        {
        }

        private async UniTask CloseSelf()
        {
            // The background, the close button, the bubble click and an item's close handler can
            // all reach here; every call after the first is a no-op.
            if (_isClose)
                return;
            _isClose = true;
            if (_bubbleId > 0)
                View.GetModule<BubbleModule>().MoveBubbleToScene(_bubbleId);

            AnimationUtils.ResetThenPlayByName(Transform.transform, "TongYongXiaoShi", true);

            // Waits 700 ms for the hide animation. The token is tied to destruction, so if the
            // view is destroyed first the delay is cancelled and Recycle is not reached.
            await UniTask.Delay(700, cancellationToken: GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// Both the full-screen background image and the close button close the dialog.
        /// </summary>
        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCloseClick()
        {
            await CloseSelf();
        }

        [Event(UIMaterialAddComplete)]
        public void OnAddPoint(IEvent e)
        {
            // Reacts only to material-add completions tagged as coming from the theme island.
            if (!(e.GetContext() is BubbleFromPart type) || type != BubbleFromPart.ThemeIsland)
            {
                return;
            }

            TextNumber.fontSize = BigFontSize;
            _addTween?.Kill();
            // Counts the text from _oldPoint to _point over 0.5 s, for example 40 to 55. Any
            // earlier tween is killed first so that two tweens never write the text at once.
            _addTween = DOTween.To(() => _oldPoint, SetTextNumber, _point, 0.5f);
            _addTween.onComplete = () => { TextNumber.fontSize = NormalFontSize; };
        }

        [Event(global::Game.Constant.EventIdDef.OnUiBubbleClick)]
        public async UniTaskVoid OnUiBubbleClick(IEvent e)
        {
            // Closes only for the bubble this dialog created; zero never matches because only a
            // positive id is kept.
            if (e.GetContext() is ulong id && id == _bubbleId)
            {
                await CloseSelf();
            }
        }

        [Event(ClickThemeReward)]
        public void OnClickThemeReward(IEvent e)
        {
            // The cast throws if the event context is not a ThemeRewardInfo.
            var info = (ThemeRewardInfo)e.GetContext();
            // One entry per unit: Count 3 with Id 7 adds 7, 7, 7.
            for (int i = 0; i < info.Count; i++)
            {
                _goodsIds.Add(info.Id);
            }

            // Captured before the call below, because that call overwrites _bubbleId through its
            // out parameter.
            var clearBubbID = _bubbleId == 0;

            // Type 3 rewards also play a goods animation for info.Id between the bubble position
            // and the reward's transform.
            if (info.Type == 3)
            {
                _themeTaskModule.PlayGoodsAnimation(BubblePos.position, info.RewardTransform.position, info.Id);
            }
            
            // The current _bubbleId is passed as the last argument while the out parameter
            // receives the new one, and clearBubbID is true when no bubble existed yet.
            _themeTaskModule.AddResourceAndPlayAnimation(info.RewardTransform.position, BubblePos.position, info.Type,
                info.Count, out _bubbleId, _goodsIds, clearBubbID, _bubbleId);
        }
    }
}
