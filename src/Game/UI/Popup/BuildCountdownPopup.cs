/*
 * Shows the remaining build time for one goods entity and offers ways to finish it early. OnOpen
 * and OnRefresh call ResetCountdown, which starts the countdown subview toward an end stamp
 * derived from the entity's start timestamp and build time. Each tick reaches OnTick, which
 * toggles the ad panel, the free button and a short-lived pay button. RefreshPaymentStatus arms
 * that pay button, OnBtnPayClick charges diamonds or gold, and every finishing path ends in
 * BuildComplete, which hides the popup. PlayTimeReduceAnimation and CraftsmenWorkComplete work as
 * a pair: the first stops the countdown and blocks clicks, the second clears the block and
 * restarts it.
 */
namespace Hotfix.Game.UI.Popup
{
    using System;
    using Cysharp.Threading.Tasks;
    using DG.Tweening;
    using UnityEngine;
    using UnityEngine.UI;
    using Engine;
    using Engine.Base;
    using Engine.Base.Components;
    using Engine.UI.Attributes;
    using Engine.Views;
    using Engine.Views.Attributes;
    using Entities;
    using Modules.Activity;
    using Modules.Player;
    using Modules.RechargeShop;
    using Modules.Goods;
    using Modules.Scene;
    using Modules.Utils;
    using vFrame.Core.Events;
    using vFrame.Core.Loggers;
    using vFrame.Core.Singletons;
    using vFrame.UI;
    using Hotfix.Common.Constant;
    using Hotfix.Common.Utils;
    using global::Game.Constant;
    using global::Game.Utils;
    using Game.UI.Castle;
    using Game.UI.RechargeShop;
    using Game.UI.Shop;
    using ResourceType = Hotfix.Common.Constant.ResourceType;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CountdownPopup.prefab")]
    public class BuildCountdownPopup : UIObject
    {
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        private readonly ActivityModule _actModule = GetModule<ActivityModule>();

        /// <summary>
        /// Remaining-time threshold at or below which the free button shows and paying is refused;
        /// it is read once from FunctionUtils when the popup object is constructed.
        /// </summary>
        private readonly int _free = FunctionUtils.GetIntValue(14);

        /// <summary>
        /// Goods entity taken from the open context; every time calculation reads its start
        /// timestamp and build time, so it must be set before ResetCountdown or any public method
        /// runs.
        /// </summary>
        private GoodsEntity _entity;

        /// <summary>
        /// True between PlayTimeReduceAnimation and CraftsmenWorkComplete; while it is set, the
        /// free and pay buttons do nothing.
        /// </summary>
        private bool _craftsmenIsWorking;

        /// <summary>
        /// Time-reduce tween, killed in OnClose so it stops driving the countdown display once the
        /// popup closes.
        /// </summary>
        private Tween _tween;

        [GameObject("PanelBG/ButtonFree")]
        public GameObject ButtonFree;

        [GameObject("PanelBG/ButtonPay")]
        public GameObject ButtonPay;

        [GameObject("PanelBG/ImageAdvertising")]
        public GameObject Advertising;

        [Component("PanelBG/ImageAdvertising/Image")]
        public UIImage AdvertisingImage;

        [Component("PanelBG/ButtonPay/TextPay")]
        public UIText TextPay;

        [Component("PanelBG/ButtonPay/Image")]
        public UIImage ImageIcon;

        [SubView("PanelBG/ImageCountdown")]
        public TimeCountdownItem Countdown;

        /// <summary>
        /// Remaining-time floor for the ad panel: OnTick re-checks ad eligibility only at or above
        /// it and hides the panel below it.
        /// </summary>
        private int _showAdMinSecond;

        /// <summary>
        /// Ticks left before the armed pay button hides; RefreshPaymentStatus sets it to 3 and
        /// OnTick counts it down.
        /// </summary>
        private int _btnPayShowSecond;

        /// <summary>
        /// While false, OnTick skips all pay button work.
        /// </summary>
        private bool _isShowBtnPay;

        /// <summary>
        /// Last known ad panel visibility, seeded from the panel's hierarchy state on open.
        /// </summary>
        private bool _isShowAd;

        /// <summary>
        /// Whether the pay icon currently shows diamonds; it starts true, so a gold icon is loaded
        /// only once the converter activity is valid.
        /// </summary>
        private bool _isDiamond = true;

        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";

        /// <summary>
        /// Ad image sprite captured on open and restored when the no-ads period ends.
        /// </summary>
        private Sprite oldSprite;

        /// <summary>
        /// The pay button is hidden before the countdown starts, so a reopened popup never shows a
        /// stale price. The ad image switches to the no-ads texture when the player already owns
        /// no-ads. The result is ResetCountdown's, so opening reports false for a build that has
        /// already expired.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            Countdown.SetTickListener(OnTick);
            _showAdMinSecond = FunctionUtils.GetIntValue(54);
            _isShowAd = Advertising.activeInHierarchy;
            _isShowBtnPay = false;
            ButtonPay.SetActive(false);
            oldSprite = AdvertisingImage.sprite;
            long time;
            if (_playerModule.HasBuyNoAds(out time))
            {
                AdvertisingImage.sprite = await LoadAssetAsync<Sprite>(NoAdsImage);
            }
            return ResetCountdown();
        }

        /// <summary>
        /// Hides the pay button and restarts the countdown; the base refresh runs only when the
        /// build has not expired, otherwise the refresh reports false.
        /// </summary>
        protected override UniTask<bool> OnRefresh(object context = null)
        {
            _isShowBtnPay = false;
            ButtonPay.SetActive(false);
            if (ResetCountdown())
            {
                return base.OnRefresh(context);
            }
            else
            {
                return UniTask.FromResult(false);
            }
        }

        /// <summary>
        /// Returns false without starting the countdown when a started build's end has passed.
        /// Otherwise the end stamp is start plus build time, or now plus build time for an
        /// unstarted build. For example, start 1000, build 300 and now 1200 gives 1300; start 0,
        /// now 5000 and build 300 gives 5300.
        /// </summary>
        private bool ResetCountdown()
        {
            long stamp = Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long startTime = _entity.GetLongProperty((int)GoodsProperty.StartTimestamp);
            int totalTime = _entity.GetIntProperty((int)GoodsProperty.BuildTime);
            if (startTime > 0 && stamp >= startTime + totalTime)
            {
                vFrame.Core.Loggers.Logger.Warning(LogTagDef.View, "CountdownPopup expired now:{0} start:{1} buildTime:{2}",
                    stamp, startTime, totalTime);
                return false;
            }
            long time = totalTime + (startTime > 0 ? startTime : stamp);
            Countdown.InitTimeCountdown(time, BuildComplete);
            return true;
        }

        /// <summary>
        /// Receives the remaining time from the countdown subview on each tick.
        /// </summary>
        private void OnTick(long countdown)
        {
            // Above the floor, ad eligibility is re-checked every tick, and the panel is touched
            // only when the result differs from its current state; a FunctionUtils switch can keep
            // the panel hidden even when the player is eligible.
            if (countdown >= _showAdMinSecond)
            {
                _isShowAd = AdvertisingUtils.CanShowAdvertising(AdvertisingType.BuildAd, _playerModule.UID);
                if (_isShowAd != Advertising.activeInHierarchy)
                {
                    bool isBuildAdOn = FunctionUtils.GetIntValue(2008) != 0;
                    if (!isBuildAdOn)
                    {
                        Advertising.SetActive(false);
                    }
                    else
                    {
                        Advertising.SetActive(_isShowAd);
                    }
                }
            }
            else if (countdown < _showAdMinSecond && _isShowAd)
            {
                // Below the floor the panel is hidden once; clearing _isShowAd stops this from
                // repeating on every tick.
                Advertising.SetActive(false);
                _isShowAd = false;
            }
            // The free button follows the threshold on every tick, whether or not the pay button
            // is armed.
            ButtonFree.SetActive(countdown <= _free);
            if (!_isShowBtnPay)
            {
                return;
            }
            // Once armed with 3, the button refreshes its price on three ticks (3 to 2, 1, 0) and
            // hides on the fourth; it also hides as soon as the remaining time falls to the free
            // threshold.
            if (countdown <= _free || _btnPayShowSecond <= 0)
            {
                _isShowBtnPay = false;
                ButtonPay.SetActive(false);
            }
            else if (countdown > _free && _btnPayShowSecond > 0)
            {
                _btnPayShowSecond--;
                // The price is recomputed each tick because it depends on the shrinking remaining
                // time.
                ResetPayState(countdown);
            }
        }

        /// <summary>
        /// Shows the price for the remaining time, multiplied by DiamondToCoinNum while the
        /// currency converter activity is valid; an exchange of 5 then reads as 5 times that
        /// constant in gold.
        /// </summary>
        private async UniTask ResetPayState(long countdown)
        {
            int exchangeDiamondNum = GoodsUtils.ExchangeTimeToDiamond(countdown);
            bool diamondToCoin = _actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            TextPay.text = (exchangeDiamondNum * (diamondToCoin ? ActivityModule.DiamondToCoinNum : 1)).ToString();
            // The icon asset is reloaded only when the currency changes: gold while the icon is
            // already gold, or diamonds while it is already diamond, returns early.
            if (diamondToCoin && !_isDiamond || !diamondToCoin && _isDiamond)
            {
                return;
            }
            _isDiamond = !diamondToCoin;
            ImageIcon.sprite = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[
                diamondToCoin ? ResourceType.Gold : ResourceType.Diamond]));
        }

        /// <summary>
        /// Finalizes the build only when GoodsModule confirms it is complete, informing the scene
        /// module's worker first; the popup is hidden either way.
        /// </summary>
        private void BuildComplete()
        {
            if (_goodsModule.CheckBuildComplete(_entity))
            {
                _sceneModule.WorkerCompleted(_entity.EntityId);
                _goodsModule.BuildComplete(_entity);
            }

            SetVisible(false);
        }

        [ComponentEvent("PanelBG/ButtonFree")]
        public void OnFreeClick()
        {
            // Clicks are ignored during the time-reduce animation, so the build cannot finish
            // while the live countdown is stopped.
            if (_craftsmenIsWorking)
            {
                return;
            }
            BuildComplete();
        }

        [ComponentEvent("PanelBG/ButtonPay")]
        public async UniTaskVoid OnBtnPayClick()
        {
            if (_craftsmenIsWorking)
            {
                return;
            }
            // The price is recomputed from the current server time rather than read from the
            // label, so it matches the remaining time at the moment of the click.
            long stamp = Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long startTime = _entity.GetLongProperty((int)GoodsProperty.StartTimestamp);
            // Remaining seconds, computed from start plus build time. An unstarted build (start of
            // zero or less) counts its full build time.
            long countdown = startTime > 0 ? _entity.GetIntProperty((int)GoodsProperty.BuildTime) + startTime - stamp : _entity.GetIntProperty((int)GoodsProperty.BuildTime);
            // No charge is made at or below the free threshold; the free button covers that case.
            if (countdown <= _free)
            {
                return;
            }
            int diamondNum = GoodsUtils.ExchangeTimeToDiamond(countdown);
            bool usingConverter = _actModule.HasValidActivity(ActivityType.CurrencyConverter, false);
            diamondNum *= usingConverter ? ActivityModule.DiamondToCoinNum : 1;
            // With the converter valid, the cost is paid in gold, and a shortage opens the shop on
            // its first page. Otherwise diamonds are charged, and a shortage opens the recharge
            // shop or shows a text notice, depending on a FunctionUtils flag.
            if (usingConverter && _playerModule.Gold < diamondNum)
            {
                ShopPanel controller = await CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                controller.ChangePage(0);
                return;
            }
            if (!usingConverter && _playerModule.Diamond < diamondNum)
            {
                if (FunctionUtils.GetIntValue(2003) == 1)
                {
                    await CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                }
                else
                {
                    Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                }
                return;
            }
            // The build completes only when the resource subtraction reports success.
            if (!_playerModule.SubtractionPlayerResources(usingConverter ? ResourceType.Gold : ResourceType.Diamond, diamondNum))
            {
                return;
            }
            BuildComplete();
        }

        /// <summary>
        /// Starts a craftsmen speed-up display: it blocks the buttons, stops the live countdown and
        /// tweens the shown remaining time down by reduceTime over 1.5 seconds, for example from
        /// 600 to 480 for a reduction of 120. The entity is not changed here, and
        /// CraftsmenWorkComplete must follow for ticking to resume.
        /// </summary>
        public void PlayTimeReduceAnimation(int reduceTime)
        {
            _craftsmenIsWorking = true;
            long stamp = Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long startTime = _entity.GetLongProperty((int)GoodsProperty.StartTimestamp);
            int totalTime = _entity.GetIntProperty((int)GoodsProperty.BuildTime);
            long countdown = startTime > 0 ? startTime + totalTime - stamp : totalTime;
            long endTime = countdown - reduceTime;
            Countdown.CancelTimeCountdown();
            _tween = DOTween.To(() =>
            {
                return countdown;
            }, x =>
            {
                Countdown.InitTime(x, false);
                ButtonFree.SetActive(x <= _free);
            }, endTime, 1.5f);
        }

        /// <summary>
        /// Ends the speed-up by clearing the click block and recomputing the remaining time from
        /// the entity, not from the tweened value. If nothing remains, the build completes at once;
        /// otherwise the countdown restarts toward now plus the remaining time.
        /// </summary>
        public void CraftsmenWorkComplete()
        {
            _craftsmenIsWorking = false;
            long stamp = Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long startTime = _entity.GetLongProperty((int)GoodsProperty.StartTimestamp);
            int buildTime = _entity.GetIntProperty((int)GoodsProperty.BuildTime);
            long buildOffTime = startTime > 0 ? startTime + buildTime - stamp : buildTime;
            if (buildOffTime <= 0)
            {
                BuildComplete();
                return;
            }
            long time = stamp + buildOffTime;
            Countdown.InitTimeCountdown(time, BuildComplete);
        }

        /// <summary>
        /// Arms the pay button for three ticks and shows its current price, unless the remaining
        /// time is already at or below the free threshold.
        /// </summary>
        public void RefreshPaymentStatus()
        {
            long stamp = Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long startTime = _entity.GetLongProperty((int)GoodsProperty.StartTimestamp);
            long countdown = startTime > 0 ? _entity.GetIntProperty((int)GoodsProperty.BuildTime) + startTime - stamp : _entity.GetIntProperty((int)GoodsProperty.BuildTime);
            if (countdown <= _free)
            {
                return;
            }
            _btnPayShowSecond = 3;
            _isShowBtnPay = true;
            ButtonPay.SetActive(true);
            ResetPayState(countdown).Forget();
        }

        protected override bool OnClose()
        {
            // Stops any running time-reduce tween before the base close.
            _tween.Kill();
            _tween = null;
            return base.OnClose();
        }

        /// <summary>
        /// Switches the ad image to the no-ads texture when a no-ads period begins; OnNoAdsEnd
        /// restores the sprite captured on open.
        /// </summary>
        [Event(EventIdDef.NoAdsBegin)]
        public async UniTaskVoid OnNoAdsBegin(IEvent e)
        {
            AdvertisingImage.sprite = await LoadAssetAsync<Sprite>(NoAdsImage);
        }

        [Event(EventIdDef.NoAdsEnd)]
        public void OnNoAdsEnd(IEvent e)
        {
            AdvertisingImage.sprite = oldSprite;
        }

    }
}
