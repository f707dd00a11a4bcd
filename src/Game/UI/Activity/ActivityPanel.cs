/*
 * Window that shows one activity: its title, description or image, rows of awards above and below
 * a progress bar, a countdown and a purchase area. OnOpen gets the activity id from a trigger or
 * an int, then fills the layouts, sizes the bar, sets the pay buttons, draws progress and starts
 * the countdown. When the countdown ends, ActivityExpire may show a buy-level dialog or a purchase
 * tip once. It then either closes the panel or gathers the receivable awards into a bubble.
 * _isClose prevents a double close, and it also holds the close until a material-add event arrives
 * after the fly animation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Network;
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.RechargeShop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityPanel.prefab")]
    [UIView(UILayer.Window)]
    public class ActivityPanel : UIPanel
    {
        #region 成员

        [Component("SafeArea/ImageBG/Title/Text")]
        public UIText TitleName = null;

        [GameObject("SafeArea/ImageBG/MainContainer/Bottom/TextContent")]
        public GameObject TextContent = null;

        [GameObject("SafeArea/ImageBG/MainContainer/Bottom/ImageContent")]
        public GameObject ImageContent = null;

        [Component("SafeArea/ImageBG/MainContainer/Bottom/ImageContent/Image")]
        public UIImage ImageImage = null;

        [Component("SafeArea/ImageBG/MainContainer/Bottom/TextContent/Text")]
        public UIText TextText = null;

        [Component("SafeArea/ImageBG/MainContainer/Bottom/TextContent/Image")]
        public UIImage TextImage = null;

        [Component("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/ProgressBG/ProgressText/Item")]
        public UIImage SpecialItemImage = null;

        [GameObject("SafeArea/BubblePos")]
        public GameObject BubblePos = null;

        [Component("SafeArea/ImageBG/MainContainer/TopText/TimeBG/Text")]
        public UIText TimeText = null;

        [SubView("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/TopContent/TopAward")]
        public UILayoutGroup<ActivityAwardItem> TopAwardItemLayout;

        [SubView("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/BottomContent/BottomAward")]
        public UILayoutGroup<ActivityAwardItem> BottomAwardItemLayout;

        [Component("/")]
        public Animation Ani = null;

        [Component("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content")]
        public RectTransform Content = null;

        [Component("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/ProgressBG")]
        public RectTransform ProgressBg = null;

        [Component("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/ProgressBG/Progress")]
        public RectTransform Progress = null;

        [SubView("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/ProgressBG/LineContent/ProgressLine")]
        public UILayoutGroup<ActivityProgressLine> ProgressLineLayout;

        [Component("SafeArea/ImageBG/MainContainer/Scroll View/Viewport/Content/ProgressBG/ProgressText/Text")]
        public UIText ProgressText = null;

        [Component("SafeArea/FlyItemPos")]
        public Transform FlyItemTrans = null;

        [GameObject("SafeArea/ImageBG/MainContainer/Tip/BtnContent/ButtonPurchase")]
        public GameObject PurchaseObj = null;

        [GameObject("SafeArea/ImageBG/MainContainer/Tip/BtnContent/ButtonDisable")]
        public GameObject DisableObj = null;

        [Component("SafeArea/ImageBG/MainContainer/Tip/BtnContent/ButtonPurchase/Content/CostNum")]
        public UIText TextPurchaseCostNum;

        [Component("SafeArea/ImageBG/MainContainer/Tip/BtnContent/ButtonDisable/Content/CostNum")]
        public UIText TextDisableCostNum;

        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly ActivityModule _actModule = View.GetModule<ActivityModule>();
        private readonly PlayerSyncModule _playerSyncModule = View.GetModule<PlayerSyncModule>();
        private readonly SceneSwitchModule _sceneSwitchModule = View.GetModule<SceneSwitchModule>();
        private readonly UniversalTriggerModule _triggerModule = View.GetModule<UniversalTriggerModule>();
        private readonly PlayerActionReportModule _playerActionReportModule = View.GetModule<PlayerActionReportModule>();
        private readonly INetworkManager _network = HotfixApp.Instance().GetNetworkManager();

        /// <summary>
        /// Width given to each award slot on the progress bar; InitProgress multiplies it by the
        /// award count.
        /// </summary>
        private const int OffsetX = 123;
        /// <summary>
        /// Extra width added to the scroll content beyond the progress bar.
        /// </summary>
        private const int ContentOffsetX = 110;

        /// <summary>
        /// Id of the UI bubble created by AwardReceiver. It is 0 until a bubble exists, and
        /// CloseSelf moves a bubble to the scene only when this is set.
        /// </summary>
        private ulong _bubbleId;
        /// <summary>
        /// Set once closing has begun so that CloseSelf runs only once. AwardReceiver also sets it
        /// early to hold the close until OnMaterialAddComplete clears it.
        /// </summary>
        private bool _isClose;

        private ActivityObj _actObj;
        private ActivityTipPanel _tipPanel;
        private ActivityInfoPanel _infoPanel;
        private RechargeShopPanel _rechargeShopPanel;
        private ActivityBuyLevelDialog _buyLevelDialog;
        private ActivityPurchaseTipPanel _purchaseTipPanel;
        private Action _closeAction;
        /// <summary>
        /// Close time copied from the activity when the countdown starts; SetTime subtracts the
        /// server stamp from it on each tick.
        /// </summary>
        private long _endTime;
        private Timer _timer;

        #endregion

        #region 生命周期

        protected override async UniTask<bool> OnOpen(object context)
        {
            int activityId;
            // Trigger contexts are removed from the trigger module once used, so the same open or
            // over trigger is not handled twice. Any other context yields -1, and the panel
            // refuses to open.
            if (context is IUniversalTrigger openTrigger && openTrigger.GetResult() is UTROpenActivity openActivity)
            {
                _triggerModule.RemoveTrigger(openTrigger);
                activityId = openActivity.ActId;
            }
            else if (context is IUniversalTrigger closeTrigger && closeTrigger.GetResult() is UTRActivityOver closeActivity)
            {
                _triggerModule.RemoveTrigger(closeTrigger);
                activityId = closeActivity.ActId;
            }
            else if (context is int id)
            {
                activityId = id;
            }
            else
            {
                activityId = -1;
            }
            if (activityId == -1 || !_actModule.ActDic.TryGetValue(activityId, out var actObj))
            {
                Debug.LogError("ActivityPanel OnOpen invalid context!");
                return false;
            }

            // An activity that is not open can still open the panel if CheckCreateActivity accepts
            // it; otherwise OnOpen returns false.
            if (actObj.State != ActivityStateType.Open && !_actModule.CheckCreateActivity(actObj))
            {
                return false;
            }

            _actObj = actObj;
            // The item callbacks are registered before InitNormal sets the item counts and
            // rebuilds the layouts, so every item that gets built is opened with its index.
            TopAwardItemLayout.SetItemEnabledAction(TopItemEnabled);
            BottomAwardItemLayout.SetItemEnabledAction(BottomItemEnabled);
            ProgressLineLayout.SetItemEnabledAction(LineItemEnabled);

            // InitProgress must run before SetProgressInfo, because it sets the background width
            // that SetProgress scales.
            InitNormal();
            InitProgress();
            InitPay();
            SetProgressInfo();
            StartTimer();

            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // Stopping the timer first keeps SetTime from firing on a closed panel.
            _timer?.Cancel();
            _timer = null;

            CloseSubWindow();
            return base.OnClose();
        }

        /// <summary>
        /// Recycles the child windows this panel may own and clears their references, so later
        /// clicks create fresh ones. The buy-level dialog is not in this set.
        /// </summary>
        private void CloseSubWindow()
        {
            _tipPanel?.Recycle();
            _tipPanel = null;
            _purchaseTipPanel?.Recycle();
            _purchaseTipPanel = null;
            _infoPanel?.Recycle();
            _infoPanel = null;
            _rechargeShopPanel?.Recycle();
            _rechargeShopPanel = null;
        }
        
        private void InitPay()
        {
            // An unpaid activity shows the buy button before the close time and the disabled
            // button after it. Once paid, both buttons are hidden.
            if (!_actObj.HasPay)
            {
                var stamp = _network.GetGameServerStamp();
                PurchaseObj.SetActive(stamp < _actObj.CloseTime);
                DisableObj.SetActive(stamp > _actObj.CloseTime);
                TextPurchaseCostNum.text = _actObj.PayCost.ToString();
                TextDisableCostNum.text = _actObj.PayCost.ToString();
            }
            else
            {
                PurchaseObj.SetActive(false);
                DisableObj.SetActive(false);
            }
        }

        private void InitNormal()
        {
            // Lines sit between awards, so there is one fewer: 5 awards give 5 top items, 5 bottom
            // items and 4 lines.
            var count = _actObj.AwardList.Count;
            TopAwardItemLayout.ItemCount = count;
            BottomAwardItemLayout.ItemCount = count;
            ProgressLineLayout.ItemCount = count - 1;

            // An empty name or description key gives empty text instead of a localization lookup.
            TitleName.text = string.IsNullOrEmpty(_actObj.Name) ? "" : LocalizationUtils.GetLocalizedText(_actObj.Name);
            switch (_actObj.ResourceType)
            {
                case ActivityResourceType.ImageAndText:
                case ActivityResourceType.Text:
                {
                    // ImageAndText and Text share one layout; only ImageAndText shows and loads
                    // the side image.
                    var isJustText = _actObj.ResourceType == ActivityResourceType.Text;

                    ImageContent.SetActive(false);
                    TextContent.SetActive(true);
                    TextImage.gameObject.SetActive(!isJustText);

                    TextText.text = string.IsNullOrEmpty(_actObj.Desc)
                        ? "" : LocalizationUtils.GetLocalizedText(_actObj.Desc);
                    if (!isJustText)
                    {
                        TextImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/Main/",
                            _actObj.ImageResources));
                    }

                    break;
                }
                // The Image type hides the text block and loads its image from the same folder.
                case ActivityResourceType.Image:
                    ImageContent.SetActive(true);
                    TextContent.SetActive(false);

                    ImageImage.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/Main/",
                        _actObj.ImageResources));
                    break;
            }

            RefreshAwardItem();
        }

        private void RefreshAwardItem()
        {
            // Rebuilding makes each layout call its item-enabled callback again, which is how
            // award and line states pick up new progress.
            TopAwardItemLayout.ForceRebuildItems(false);
            BottomAwardItemLayout.ForceRebuildItems(false);
            ProgressLineLayout.ForceRebuildItems(false);
        }
        
        private void InitProgress()
        {
            //奖励项数与background长度对应
            var height = ProgressBg.sizeDelta;
            // The width equals the award count times OffsetX. For example, 5 awards give 123 + 4 *
            // 123 = 615, and the scroll content becomes 615 + 110 = 725 wide.
            height = new Vector2(OffsetX + ((_actObj.AwardList.Count - 1) * OffsetX), height.y);
            ProgressBg.sizeDelta = height;
            // 修改Content长度
            Content.sizeDelta = new Vector2(height.x + ContentOffsetX, Content.sizeDelta.y);
        }

        /// <summary>
        /// 设置Slider的Value
        /// </summary>
        /// <param name="target"></param>
        private void SetProgress(float target)
        {
            // The fill width is the background width times target; for example, 615 * 0.5 = 307.5.
            Progress.sizeDelta = new Vector2(ProgressBg.sizeDelta.x * target, Progress.sizeDelta.y);
        }

        private void SetProgressInfo()
        {
            var activityId = _actObj.ActivityId;
            // The text shows the raw current progress against the threshold of the next award
            // index. The bar uses the module's percent instead.
            var curProgress = _actModule.GetCurPercent(activityId);
            ProgressText.text = string.Format("{0}/{1}", _actObj.CurProgress,
                _actModule.GetProgress(activityId, _actModule.GetNextIndex(activityId)));
            SetProgress(curProgress);
            RefreshAwardItem();
            ProgressLineLayout.ForceRebuildItems(false);
        }
        
        private void StartTimer()
        {
            // Any running countdown is cancelled before a new one may be attached.
            _timer?.Cancel();
            var stamp = _network.GetGameServerStamp();
            // Local activities count as expired only after the close time, while both server
            // classes also count as expired before their open time. An expired activity shows zero
            // and runs ActivityExpire with no timer, and Pernanment activities get no countdown.
            switch (_actObj.ActClass)
            {
                case ActivityClass.Local:
                    //开服活动：活动结束后
                    if (stamp > _actObj.CloseTime)
                    {
                        TimeText.text = TimeFormatUtils.TimeStampFormatNormal(0);
                        ActivityExpire().Forget();
                        return;
                    }
                    break;
                case ActivityClass.Sever:
                    //限制时间区服活动没到打开时间和大于活动结束时间（已到）情况
                    if (stamp < _actObj.OpenTime || stamp > _actObj.CloseTime)
                    {
                        TimeText.text = TimeFormatUtils.TimeStampFormatNormal(0);
                        ActivityExpire().Forget();
                        return;
                    }
                    break;
                case ActivityClass.SeverNoLimit:
                    //无限制时间区服活动没到打开时间和大于活动结束时间（已到）情况
                    if (stamp < _actObj.OpenTime || stamp > _actObj.CloseTime)
                    {
                        TimeText.text = TimeFormatUtils.TimeStampFormatNormal(0);
                        ActivityExpire().Forget();
                        return;
                    }
                    break;
                case ActivityClass.Pernanment:
                    return;
            }

            _endTime = _actObj.CloseTime;
            // The remaining time is clamped at zero before the first tick.
            TimeText.text = TimeFormatUtils.TimeStampFormatNormal(_endTime > stamp ? _endTime - stamp : 0);
            _timer = AttachTimer(1, SetTime);
        }

        private void SetTime()
        {
            // When the close time is reached, the timer stops, the pay buttons are refreshed for
            // the new stamp and the expiry flow starts. The text is clamped so it never shows a
            // negative value.
            var delta = _endTime - _network.GetGameServerStamp();
            if (delta <= 0)
            {
                _timer?.Cancel();
                InitPay();  //刷新付费区按钮状态
                ActivityExpire().Forget();
            }

            TimeText.text = TimeFormatUtils.TimeStampFormatNormal(delta < 0 ? 0 : delta);
        }

        #endregion

        #region UI操作接口
        /// <summary>
        /// 点击付费选项
        /// </summary>
        /// <returns></returns>
        private async UniTask ShowPurchaseTipWindow()
        {
            // Only one purchase tip exists at a time. Its first callback clears this reference,
            // and its second callback opens the recharge panel.
            if (_purchaseTipPanel == null)
            {
                _purchaseTipPanel = await CreateSubView<ActivityPurchaseTipPanel>(Transform, _actObj);
                _purchaseTipPanel.SetCallback(OnPurchaseTipPanelClose, ShowRechargePanel);
            }
        }

        // 活动购买面板
        private async UniTask ShowRechargePanel()
        {
            var configReader = GameApp.Instance().GetConfigReader();
            
            // The shop opens only when FunctionUtils.GetIntValue(2003) equals 1; any other value
            // shows a text notification instead.
            if (FunctionUtils.GetIntValue(2003) == 1)
            {
                if (_rechargeShopPanel == null)
                {
                    Ani.Play("HeBingJingSaiXiaoShi");//触及activitypanel的隐藏，用合并竞赛代替
                    // The shop opens as a top view bound to this panel's destroy token, and its
                    // close function brings this panel back.
                    _rechargeShopPanel = await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                    _rechargeShopPanel.SetCloseFunc(OnRechargePanelClose);
                }
            }
            else
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
            }
        }

        private void OnPurchaseTipPanelClose()
        {
            _purchaseTipPanel = null;
        }

        private async UniTask OnRechargePanelClose()
        {
            _rechargeShopPanel = null;
            // Replays this panel's show animation first, then lets any open purchase tip or
            // buy-level dialog replay its own.
            await Ani.PlayUntilFinished("HeBingJingSaiTanChu", GetDestroyCancellationToken());
            _purchaseTipPanel?.PlayAnimation();
            _buyLevelDialog?.PlayAnimation();
        }

        private void OnBuyLevelDialogClose()
        {
            _buyLevelDialog = null;
        }

        private async UniTaskVoid ActivityExpire()
        {
            var activityId = _actObj.ActivityId;
            // GetNextIndex gives the index of the next award to reach, so a value above 0 means at
            // least one award has been reached.
            var curIndex = _actModule.GetNextIndex(activityId);
            CloseSubWindow();

            if (curIndex > 0 && !_actObj.HasPopUp)
            {
                // HasPopUp is set before awaiting, so the dialog or tip appears only once per
                // activity object even if expiry runs again.
                _actObj.HasPopUp = true;
                // With 5 awards, a next index of 3 gives 4 <= 5 and shows the buy-level dialog. A
                // next index of 5 gives 6 > 5 and falls through to the purchase tip, which is
                // shown only if unpaid.
                if (curIndex + 1 <= _actObj.AwardList.Count)
                {
                    if (_buyLevelDialog == null)
                    {
                        _buyLevelDialog = await View.CreateTopView<ActivityBuyLevelDialog>(GetDestroyCancellationToken(), _actObj);
                        _buyLevelDialog.SetCallback(OnBuyLevelDialogClose, ShowRechargePanel);
                    }
                    // Waiting until the dialog is recycled keeps the close or award step below
                    // from running while it is on screen.
                    await _buyLevelDialog.WaitForRecycle(GetDestroyCancellationToken());
                }
                else if (!_actObj.HasPay)
                {
                    await ShowPurchaseTipWindow();
                    if (_purchaseTipPanel != null)
                    {
                        await _purchaseTipPanel.WaitForRecycle(GetDestroyCancellationToken());                        
                    }
                }
            }
            
            // If nothing is left to receive, the panel closes at once. Otherwise the awards are
            // gathered with isClick false, which holds the close until the material-add event.
            if (!_actModule.CheckCouldReceiver(_actObj.ActivityId))
            {
                CloseSelf().Forget();
            }
            else
            {
                AwardReceiver(_actObj.ActivityId, false);
            }
        }
        
        private async UniTaskVoid CloseSelf()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            // A bubble created by AwardReceiver is handed to the scene so its awards outlive the
            // panel.
            if (_bubbleId != default)
            {
                _bubbleModule.MoveBubbleToScene(_bubbleId);
            }
            // The close listener runs before the disappear animation. The panel recycles when the
            // animation ends, or the destroy token cancels the wait.
            _closeAction?.Invoke();

            await Ani.PlayUntilFinished("HeBingJingSaiXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }

        public void SetCloseListener(Action closeAction)
        {
            _closeAction = closeAction;
        }

        private async UniTaskVoid TopItemEnabled(ActivityAwardItem item, int index)
        {
            // Each award item receives the activity id, its index, and whether it belongs to the
            // bottom row.
            await item.Open(new Tuple<int, int, bool>(_actObj.ActivityId, index, false));
        }

        private async UniTaskVoid BottomItemEnabled(ActivityAwardItem item, int index)
        {
            await item.Open(new Tuple<int, int, bool>(_actObj.ActivityId, index, true));
        }

        private async UniTaskVoid LineItemEnabled(ActivityProgressLine item, int index)
        {
            await item.Open(_actModule.GetNextIndex(_actObj.ActivityId) > index);
        }
        #endregion

        #region 事件

        [Event(EventIdDef.UIMaterialAddComplete)]
        public void OnMaterialAddComplete(vFrame.Core.Events.IEvent e)
        {
            // Acts only when AwardReceiver has set _isClose to hold the close. The flag is cleared
            // first because CloseSelf returns early while it is set.
            if (_isClose)
            {
                _isClose = false;
                CloseSelf().Forget();
            }
        }

        [Event(EventIdDef.ActivityAwardReceiver)]
        public void AwardReceiverEvent(vFrame.Core.Events.IEvent e)
        {
            // The context is cast to int, so this event must carry an activity id.
            var activityId = (int)e.GetContext();
            AwardReceiver(activityId);
        }

        [Event(EventIdDef.UpdateActivityProgress)]
        public void UpdateProgress(vFrame.Core.Events.IEvent e)
        {
            // A null context refreshes this panel for any activity; an id refreshes it only when
            // the id matches.
            if (e.GetContext() == null)
            {
                SetProgressInfo();
                return;
            }
            var activityId = (int)e.GetContext();
            if (activityId == _actObj.ActivityId)
            {
                SetProgressInfo();
            }
        }

        [Event(EventIdDef.ExAwardPurchaseCompleted)]
        public void OnExAwardPurchaseCompleted(vFrame.Core.Events.IEvent e)
        {
            InitPay();
        }

        // 监听气泡点击事件
        [Event(EventIdDef.OnUiBubbleClick)]
        public void OnBubbleClick(vFrame.Core.Events.IEvent e)
        {
            if (e.GetContext() is ulong bubbleId)
            {
                // Clicking the bubble that this panel created closes the panel.
                if (bubbleId == _bubbleId)
                {
                    CloseSelf().Forget();
                }
            }
        }

        [ComponentEvent("SafeArea/ImageBG/MainContainer/Tip/BtnContent/TipButton", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid ClickTipButton()
        {
            if (_tipPanel == null)
            {
                // The tip panel is created once and reused; later clicks only make it visible
                // again.
                _tipPanel = await CreateSubView<ActivityTipPanel>(Transform, null);
            }
            _tipPanel?.SetVisible(true);
        }

        [ComponentEvent("SafeArea/ImageBG/MainContainer/Tip/BtnContent/ButtonPurchase", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid ClickPurchaseButton()
        {
            await ShowPurchaseTipWindow();
        }

        [ComponentEvent("SafeArea/ImageBG/MainContainer/Bottom/ButtonContent/StartButton", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid ClickStartButton()
        {
            #region 点击活动传送（不同scene下有对应scene活动）
            // 岛屿活动 - 主岛传送到小岛
            if (ActivityModule.IsActivityIslandType(_actObj.ActType) && _actObj.State == ActivityStateType.Open && _sceneModule.CurrentSceneId == 1)
            {
                // From scene 1, an open island activity switches to the first scene in SceneIds
                // other than 1.
                foreach (var sceneId in _actObj.SceneIds)
                {
                    if (sceneId != 1)
                    {
                        await _sceneSwitchModule.ChangeScene(sceneId, _actObj.ActivityId);
                        return;
                    }
                }
            }
            // 其他活动或岛屿活动-小岛传送
            if (!_actModule.CheckIsCurrentSceneActivity(_actObj.ActivityId))
            {
                // Only the first entry of SceneIds is used, and nothing happens if it is empty.
                // Either way, the info panel is not shown.
                foreach (var sceneId in _actObj.SceneIds)
                {
                    await _sceneSwitchModule.ChangeScene(sceneId, _actObj.ActivityId);
                    break;
                }
                return;
            }

            #endregion
            // The info panel is created once, then refilled with the activity and shown on every
            // click.
            if (_infoPanel == null)
            {
                _infoPanel = await CreateSubView<ActivityInfoPanel>(Transform, null);
            }
            _infoPanel?.InitInfo(_actObj);
            _infoPanel?.SetVisible(true);
        }

        /// <summary>
        /// Clicking the root object or the close button both close the panel.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void CloseBtn()
        {
            CloseSelf().Forget();
        }

        #endregion
        
        #region 逻辑方法

        private void AwardReceiver(int activityId, bool isClick = true)
        {
            // A call from ActivityExpire sets _isClose early, so the CloseSelf call below returns
            // at once and the real close waits for OnMaterialAddComplete.
            if (!isClick)
            {
                _isClose = true;
            }
            var list = _actModule.GetAward(activityId);
            var bubblePos = BubblePos.transform.position;
            // The first award batch creates a bubble at BubblePos. Later batches add the new goods
            // ids to the bubble's existing ones and reset its data, so list then holds the
            // combined ids.
            if (_bubbleId == 0)
            {
                // 气泡信息
                _bubbleId = _bubbleModule.CreateBubbleToUI(list, bubblePos);
            }
            else
            {
                var oldList = _bubbleModule.GetBubbleData(_bubbleId).GoodsDrop.GetGoodsDropIds();
                oldList.AddRange(list);
                _bubbleModule.ResetBubbleData(_bubbleId, oldList);
                list.Clear();
                list = oldList;
            }
            var action = new PARActivityAwardReceive()
            {
                ActId = activityId,
                Bubble = { Index = _bubbleId }
            };
            action.Bubble.Ids.AddRange(list);
            // The recorded bubble position is set to zero rather than taken from bubblePos.
            action.Bubble.PosX = 0;
            action.Bubble.PosY = 0;
            action.Bubble.PosZ = 0;
            // Each call records one award-receive action carrying the activity id, the bubble
            // index and all of the bubble's ids.
            _playerActionReportModule.AddActionRecord(action);
            if (isClick)
            {
                // A player click raises the bubble-click event with the bubble position.
                GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.OnUiBubbleClick, bubblePos);
            }
            else //到起泡飞行结束
            {
                // On expiry, a fly-collect event is raised from the panel to the bubble with the
                // first goods id, followed by the held close.
                GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.FlyCollectCompleted1,
                    new UIMaterialAddEventContext(this.Transform.position, bubblePos, list[0],
                        BubbleFromPart.Activity));
                CloseSelf().Forget();
            }
        }

        #endregion
    }
}
