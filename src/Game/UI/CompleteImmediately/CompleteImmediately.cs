/*
 * Window that lets the player finish, right away, a goods entity that is still building or
 * ripening. The remaining time is the entity's time stamp plus its interval minus the server time.
 * It drives a countdown, and each tick updates the diamond cost (or the coin cost during the
 * currency converter activity). Near the end the tick swaps in a free-complete button, and it
 * relabels or hides the rewarded-ad button. Callers supply the complete, stop and ad callbacks
 * through setters, and each one runs only if it is set. Every close path goes through ClosePanel,
 * so the close animation plays once.
 */
using System;
using Game.Constant;
using Game.Utils;
using UnityEngine;
using vFrame.UI;
using global::Game;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.RechargeShop;
using Hotfix.Game.UI.Shop;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Game.UI.CompleteImmediately
{
    [Asset("Assets/Bundles/UI/UIView/CompleteImmediately/Prefabs/CompleteImmediately.prefab")]
    [UIView(ViewLayer.Window)]
    public class CompleteImmediately : UIPanel
    {
        private readonly PlayerModule _playerModule = View.GetModule<PlayerModule>();
        private readonly ActivityModule _activityModule = View.GetModule<ActivityModule>();

        private GoodsEntity _entity = null;
        /// <summary>
        /// Seconds left. StartTimer and every tick refresh it, and IsShowFreeButton compares it
        /// with FreeTime.
        /// </summary>
        private long _countDownTime = 0;
        /// <summary>
        /// This starts true, so the icon sprite is first loaded only when the converter activity
        /// calls for coins.
        /// </summary>
        private bool _isDiamond = true;

        /// <summary>
        /// Because the field is static, it is read once per type load. A remaining time at or below
        /// it makes completion free for the goods types that IsShowFreeButton accepts.
        /// </summary>
        private static readonly int FreeTime = FunctionUtils.GetIntValue(FunctionDef.HurryFreeTime);
        /// <summary>
        /// During ticks, the ad button is hidden once fewer than this many seconds remain.
        /// </summary>
        private int _rewardedHideSecond = 0;
        /// <summary>
        /// The time the ad would cut. RefreshLayout sets it, each tick recomputes it from the
        /// remaining time, and the ad callback receives it.
        /// </summary>
        private int _rewardedSpeedUp = 0;

        /// <summary>
        /// One-shot flags: the ad button label is written once for the speed-up text and once more
        /// for the finish text, not on every tick.
        /// </summary>
        private bool _isSetAdvanceTime;
        private bool _isSetAdvanceComplete;
        
        private Func<UniTaskVoid> _completeCallBack;
        private Func<UniTaskVoid> _stopCallBack;
        private bool _isClickClose;
        private Func<int, UniTaskVoid> _playAdCallback;

        const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        [GameObject("SafeArea/ImageBG/TextAdTip")]
        public GameObject AdTipObj;

        [GameObject("SafeArea/ImageBG/ButtonContent/ButtonComplete")]
        public GameObject ButtonComplete;

        [GameObject("SafeArea/ImageBG/ButtonContent/ButtonFreeComplete")]
        public GameObject ButtonFreeComplete;

        [GameObject("SafeArea/ImageBG/ButtonContent/ButtonAdvance")]
        public GameObject ButtonAdvance;
        [Component("SafeArea/ImageBG/ButtonContent/ButtonAdvance/Image")]
        public UIImage ButtonAdvanceImage;

        [GameObject("SafeArea/ImageBG/ButtonContent/ButtonStop")]
        public GameObject ButtonStop;

        [SubView("SafeArea/ImageBG/ImageContent/TimeCountdown")]
        public TimeCountdownItem Countdown;

        [Component("SafeArea/ImageBG/ButtonContent/ButtonComplete/Image")]
        public UIImage ImageIcon;

        [Component("SafeArea/ImageBG/ButtonContent/ButtonComplete/TextNumber")]
        public UIText TextNumber;
        [Component("SafeArea/ImageBG/ButtonContent/ButtonAdvance/Text")]
        public UIText TextAdvance;
        
        [Component("SafeArea/ImageBG/ButtonContent")]
        public HorizontalLayoutGroup ButtonContent;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            _rewardedHideSecond = FunctionUtils.GetIntValue(FunctionDef.RewardedAdsPopupEnd);
            Countdown.SetTickListener(OnTick);
            await Refresh();

            // Players who bought the no-ads item see the no-ads image on the ad button.
            if (_playerModule.HasBuyNoAds(out _))
            {
                ButtonAdvanceImage.sprite = await this.LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            RefreshLayout();
            StartTimer();
        }
        private void RefreshLayout()
        {
            bool isShowStopButton = IsShowStopButton();
            // The ad button needs build ads to be available and at least the configured start time
            // to remain. For example, with a start value of 600 and 400 seconds left, the button
            // stays hidden.
            bool isShowAdButton = AdvertisingUtils.CanShowAdvertising(AdvertisingType.BuildAd, _playerModule.UID)
                                  && GetCountDownTime() >= FunctionUtils.GetIntValue(FunctionDef.RewardedAdsPopupStart);
            bool isShowFreeButton = IsShowFreeButton();
            _rewardedSpeedUp = isShowAdButton ? FunctionUtils.GetIntValue(FunctionDef.RewardedAdsPopupSpeedUp) : 0;
        
            ButtonStop.SetActive(isShowStopButton);
            ButtonAdvance.SetActive(isShowAdButton);
            AdTipObj.SetActive(isShowAdButton);
            ButtonFreeComplete.SetActive(isShowFreeButton);
            ButtonComplete.SetActive(!isShowFreeButton);
            // The buttons sit close together only when both the stop button and the ad button are
            // visible; otherwise they are spaced wide.
            const int narrowSpacing = 26, wideSpacing = 100;
            var spacing = isShowStopButton && isShowAdButton
                ? narrowSpacing : wideSpacing;
            ButtonContent.spacing = spacing;
        }

        private void StartTimer()
        {
            _countDownTime = GetCountDownTime();
            // With no time left there is nothing to count down, so the panel closes at once.
            if (_countDownTime <= 0)
            {
                ClosePanel().Forget();
                return;
            }
            // The countdown takes an absolute server-time target, so the remaining seconds are
            // added to the current server stamp.
            var targetTime = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp() + _countDownTime;
            Countdown.InitTimeCountdown(targetTime, TimeCountdownFinish);
        }

        private void OnTick(long countdownTime)
        {
            _countDownTime = countdownTime;
            // This is recomputed on every tick, so the label and the value passed to the ad
            // callback follow the remaining time.
            _rewardedSpeedUp = AdvertisingUtils.CalculateSpeedUp(countdownTime);

            #region 底部广告条按钮
            if (ButtonAdvance.activeInHierarchy)
            {
                var isUpdate = false;
                // While more time remains than the ad would remove, the label shows the cut in
                // minutes; for example, 1800 seconds shows as 30. Once the remaining time drops to
                // that amount, the label switches to the finish-now text. Each label is written at
                // most once.
                if (!_isSetAdvanceTime
                    && countdownTime > _rewardedSpeedUp)
                {
                    //广告加速时间
                    isUpdate = true;
                    _isSetAdvanceTime = true;
                }
                else if (!_isSetAdvanceComplete && countdownTime <= _rewardedSpeedUp)
                {
                    //广告加速完成
                    isUpdate = true;
                    _isSetAdvanceComplete = true;
                }

                if (isUpdate)
                {
                    TextAdvance.text = countdownTime > _rewardedSpeedUp
                        ? LocalizationUtils.GetLocalizedText("ID_BUTTON_SUODUANSHIJIAN", _rewardedSpeedUp / 60)
                        : LocalizationUtils.GetLocalizedText("ID_BUTTON_LIJIWANCHENG");
                }
            
                //广告加速++消失
                if (countdownTime < _rewardedHideSecond)
                {
                    // Once the ad button is hidden, the spacing narrows around the buttons that
                    // are left.
                    ButtonAdvance.SetActive(false);
                    AdTipObj.SetActive(false);
                    const int spacingRight = 26;
                    ButtonContent.spacing = spacingRight;
                }
            }
            #endregion

            var goldNum = GetNeedDiamond();

            // Completion is also free when the cost comes to zero or less, even for goods types
            // that IsShowFreeButton rejects.
            var isShowFreeButton = IsShowFreeButton() || goldNum <= 0;
            ButtonFreeComplete.SetActive(isShowFreeButton);
            ButtonComplete.SetActive(!isShowFreeButton);

            if (isShowFreeButton)
            {
                return;
            }
            //是否显示金币
            var isShowGold =  _activityModule.HasValidActivity(ActivityType.CurrencyConverter);
            // During the converter activity, the diamond cost is shown converted into coins by
            // multiplying it by the module's rate.
            TextNumber.text = (goldNum * (isShowGold ? ActivityModule.DiamondToCoinNum : 1)).ToString();

            // The sprite is reloaded only when the currency changes, not on every tick.
            if ((isShowGold && !_isDiamond) ||
                (!isShowGold && _isDiamond))
            {
                return;
            }

            _isDiamond = !isShowGold;
            ImageIcon.sprite = this.LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", global::Hotfix.Common.Constant.ResourceDef.ResourceIcons[isShowGold ? ResourceType.Coin : ResourceType.Diamond]));
        }

        private void TimeCountdownFinish()
        {
            CloseSelf().Forget();
        }

        private int GetNeedDiamond()
        {
            var seconds = GetCountDownTime();
            // The cost comes from the current remaining time, not from the cached _countDownTime.
            return GoodsUtils.ExchangeTimeToDiamond(seconds);
        }

        private long GetCountDownTime()
        {
            int goodType = _entity.GetIntProperty((int)GoodsPropertyKeyDef.GoodsTypeKey);
            var goodsEnum = (GoodsTypeDef)goodType;
            
            var timeNow = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            switch (goodsEnum)
            {
                // Construction-type goods finish at their construct stamp plus construct interval.
                // For example, stamp 1000, interval 300 and now 1200 leave 100.
                case GoodsTypeDef.ResourcesTree:
                case GoodsTypeDef.GrayBuilding:
                case GoodsTypeDef.Building:
                case GoodsTypeDef.Castle:
                {
                    var constructTimeInterval = _entity.GetIntProperty((int)GoodsPropertyKeyDef.ConstructTimeIntervalKey, 0);
                    var constructTimeStamp = _entity.GetLongProperty((int)GoodsPropertyKeyDef.ConstructTimeStampKey);
                    return constructTimeInterval + constructTimeStamp - timeNow;
                }
                // Fruit trees finish at their mature stamp plus mature interval.
                case GoodsTypeDef.FruitTrees:
                {
                    var constructTimeStamp = _entity.GetLongProperty((int)GoodsPropertyKeyDef.MatueTimeKey);
                    var matureTimeInterval = _entity.GetIntProperty((int)GoodsPropertyKeyDef.MatureTimeIntervalKey);
                    return constructTimeStamp + matureTimeInterval - timeNow;
                }
            }
            
            // Any other goods type logs an error and reports 0, which makes StartTimer close the
            // panel.
            vFrame.Core.Loggers.Logger.Error(LogTagDef.View, "Not Deal Goods Type,Type ={0}", goodType);
            return 0;
        }

        private bool IsShowStopButton()
        {
            int goodType = _entity.GetIntProperty((int)GoodsPropertyKeyDef.GoodsTypeKey);
            // Only resource trees and gray buildings can be stopped; castles, buildings and fruit
            // trees cannot.
            return goodType == (int)GoodsTypeDef.ResourcesTree || goodType == (int)GoodsTypeDef.GrayBuilding;
        }

        private bool IsShowFreeButton()
        {
            var goodsType = (GoodsTypeDef)_entity.GetIntProperty((int)GoodsPropertyKeyDef.GoodsTypeKey);
            switch (goodsType)
            {
                case GoodsTypeDef.ResourcesTree:
                case GoodsTypeDef.GrayBuilding:
                case GoodsTypeDef.Castle:
                case GoodsTypeDef.FruitTrees:
                    // Buildings are not in this list, so this rule never makes them free.
                    return _countDownTime <= FreeTime;
                default:
                    return false;
            }
        }

        #region View event

        /// <summary>
        /// Both the close button and the root object close through the guarded animation.
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ButtonClose")]
        [ComponentEvent("/")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await ClosePanel();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonComplete")]
        public async UniTaskVoid OnBtnCompleteClick()
        {
            var isPayByDiamond = await ExecutePayComplete();
            // When payment fails, the panel stays open beneath the shop, the recharge view or the
            // notice.
            if (!isPayByDiamond)
            {
                return;
            }
            
            await ClosePanel();
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonAdvance")]
        public async UniTaskVoid OnBtnAdClick()
        {
            _playerModule.AdType = AdvertisingType.BuildAd;
            
            var code = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A not-ready ad and any other failure show different notices, and both leave the
            // panel open.
            if (code != (int)AdvertisingResultCode.PlaySuccess)
            {
                if (code == (int)AdvertisingResultCode.PlayNotReady)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                return;
            }
            _playerModule.AddPlayAdCount(1);
            AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.BuildAd, _playerModule.UID);

            global::Game.GameApp.Instance().GetEventDispatcher().DispatchEvent(HotfixEventDef.NotifyBaseGoodsChange);
            await ClosePanel();
            // The callback runs only after the close animation finishes. It receives the speed-up
            // value from the last tick or from the layout.
            _playAdCallback?.Invoke(_rewardedSpeedUp);
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonStop")]
        public async UniTaskVoid OnBtnStopClick()
        {
            // Both branches close the panel. The stop callback runs only when the goods type can
            // still be stopped.
            if (!IsShowStopButton())
            {
                await ClosePanel();
            }
            else
            {
                _stopCallBack?.Invoke();
                await ClosePanel();
            }
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonContent/ButtonFreeComplete")]
        public void OnBtnFreeCompleteClick()
        {
            // This recycles without the close animation and without the close guard.
            _completeCallBack?.Invoke();
            Recycle();
        }
        #endregion

        private async UniTask<bool> ExecutePayComplete()
        {
            var goldNum = GetNeedDiamond();
            //如果等于0 那么是免费
            if (goldNum <= 0)
            {
                _completeCallBack?.Invoke();
                return true;
            }
        
            //是否显示金币
            var isShowGold = _activityModule.HasValidActivity(ActivityType.CurrencyConverter);
            // The charge is in coins during the converter activity and in diamonds otherwise. If
            // it fails, the coin shop page opens during the activity; otherwise the recharge
            // switch chooses between the recharge view and a notice.
            var canPay =
                _playerModule.SubtractionPlayerResources(isShowGold ? ResourceType.Coin : ResourceType.Diamond, goldNum * (isShowGold ? ActivityModule.DiamondToCoinNum : 1));
            if (!canPay)
            {
                if (isShowGold)
                {
                    var shop = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                    shop.ChangePage((int)ShopPageType.Coin);
                }
                else
                {
                    global::Game.GameApp.Instance().GetConfigReader();
                    if (FunctionUtils.GetIntValue(FunctionDef.NewRechargeEnable) == 1)
                    {
                        //打开新的充值页面
                        await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                    }
                    else
                    {
                        HotfixApp.Instance().GetUIManager().AddTextNotificationId(TextDefine.ID_200096);
                    }
                }
                return false;
            }
            // The complete callback runs only after a successful charge or a zero cost, and the
            // caller then closes the panel.
            _completeCallBack?.Invoke();
            return true;
        }

        public void SetStopCallBack(Func<UniTaskVoid> callBack)
        {
            _stopCallBack = callBack;
        }
        public void SetCompleteCallBack(Func<UniTaskVoid> callBack)
        {
            _completeCallBack = callBack;
        }

        public void SetPlayAdCallback(Func<int, UniTaskVoid> callback)
        {
            _playAdCallback = callback;
        }
        private async UniTaskVoid CloseSelf()
        {
            await ClosePanel();
        }

        private async UniTask ClosePanel()
        {
            // Every close path passes this guard. The first call sets the flag, so later clicks,
            // the countdown finish and tick-time closes do nothing. A destroyed GameObject skips
            // the animation.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        protected override bool OnClose()
        {
            base.OnClose();
            _entity = null;
            _completeCallBack = null;
            _stopCallBack = null;
            return true;
        }
    }
}
