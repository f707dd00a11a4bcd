/*
 * Shows a growing crop's harvest product, a slider of grown against remaining sessions and a
 * countdown to ripening. It also lets the player open a complete-immediately view to finish the
 * crop or shorten the wait. OnOpen only stores the entity and ad settings, so RefreshUI must be
 * called afterwards to load the view and start the timer. The end time is the begin-countdown
 * stamp plus the countdown length, compared against the game server stamp. The ad callback lowers
 * the stored countdown, animates the shown time down over 1.5 seconds and restarts the countdown
 * one second later.
 */
using System;
using System.Globalization;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.CompleteImmediately;
using UnityEngine;
using XlsxConvert.Auto.GoodsConf;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CropHarvestingPopup.prefab")]
    public class CropHarvestingPopup : UIObject
    {
        [Component("PanelBG")] public Transform PanelBg;
        [Component("PanelBG/TextCropName")] public UIText TextCropName;
        [SubView("PanelBG/CommonComponentsGridSlider")] public CommonComponentsGridSlider Slider;
        [Component("PanelBG/CommonComponentsGridSlider/ImageCropIcon")] public UIImage ImageCropIcon;
        [SubView("PanelBG/ImageTimeBG")] public TimeCountdownItem Countdown;
        [SubView("PanelBG/TimeCountdownPro")] public TimeCountdownProItem CountdownPro;
        [GameObject("PanelBG/ButtonFelling/ImageAdvertising")] public GameObject Advertising;
        [Component("PanelBG/ButtonFelling/ImageAdvertising/Image")] public UIImage AdvertisingImage;

        /// <summary>
        /// Property keys on the goods entity: the begin-countdown key is read as a long, the
        /// end-goods-pool key as a string and the rest as ints.
        /// </summary>
        private const int GoodsIdProperty = 201;
        private const int EndGoodsPoolProperty = 226;
        private const int TimeCountdownProperty = 227;
        private const int GrowthSessionProperty = 228;
        private const int BeginCountdownTimeProperty = 230;
        private const int HarvestSessionProperty = 231;

        private GoodsEntity _goodsEntity;
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        /// <summary>
        /// Harvest time from the goods config, set only in StartTimer and passed to the Pro
        /// countdown as its base duration when the animation and the restart use it.
        /// </summary>
        private long _realCountdown;
        /// <summary>
        /// Records which countdown StartTimer activated, so the reduce animation and
        /// TimeReduceComplete cancel and restart that same one.
        /// </summary>
        private bool _hasAttributes;
        /// <summary>
        /// Time-reduce tween; any running one is killed before a new one starts and again on close.
        /// </summary>
        private Tween _tween;
        /// <summary>
        /// Mirrors whether the ad badge is shown, so OnTick only calls SetActive when the state
        /// changes.
        /// </summary>
        private bool _isShowAd;
        /// <summary>
        /// Remaining-time threshold read from function config 54; below it the ad badge is hidden.
        /// </summary>
        private int _showAdMinSecond;
        /// <summary>
        /// The context is cast with as, so a non-GoodsEntity context leaves _goodsEntity null. The
        /// localization handler added here is removed in OnClose.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Seeds the flag from the prefab's current badge state rather than assuming it is
            // hidden.
            _isShowAd = Advertising.activeSelf;
            _showAdMinSecond = FunctionUtils.GetIntValue(54);
            GameApp.Instance().GetLocalization().OnLocalize += OnLanguageChange;
            _goodsEntity = context as GoodsEntity;
            // Players who bought no-ads get a different badge image; the badge itself is still
            // driven by OnTick.
            if (_playerModule.HasBuyNoAds(out _))
            {
                AdvertisingImage.sprite = await LoadAssetAsync<Sprite>(NoAdsImage);
            }

            return true;
        }

        /// <summary>
        /// Must run after OnOpen; the view is loaded before the timer so the slider and name are in
        /// place when the countdown starts.
        /// </summary>
        public async UniTask RefreshUI()
        {
            await UpdateView();
            StartTimer();
        }
        
        private void OnLanguageChange(string str)
        {
            TextCropName.text = GoodsUtils.GetGoodsName(GetEntityHarvestGoods());
        }
        
        private async UniTask UpdateView()
        {
            // The string argument is not used by the handler, so an empty one is passed.
            OnLanguageChange("");
            var icon = GoodsUtils.GetGoodsResourcesPath(GetEntityHarvestGoods());
            ImageCropIcon.sprite =  await LoadAssetAsync<Sprite>(icon);
            // The slider gets the total grown sessions and the remaining ones, e.g. 5 grown and 2
            // harvested gives 5 and 3.
            int grownCount = _goodsEntity.GetIntProperty(GrowthSessionProperty);
            int harvestCount = _goodsEntity.GetIntProperty(HarvestSessionProperty);
            await Slider.RefreshGridLayOut(grownCount, grownCount - harvestCount);
        }
        
        
        /// <summary>
        /// When the server time is already past the end time nothing is started and neither
        /// countdown is toggled, e.g. stamp 1000, countdown 600 and current 1700 returns because
        /// 1700 &gt;= 1600.
        /// </summary>
        private void StartTimer()
        {
            long current = Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var stamp = _goodsEntity.GetLongProperty(BeginCountdownTimeProperty);
            var timeCountdown = _goodsEntity.GetIntProperty(TimeCountdownProperty);

            if (current >= stamp + timeCountdown)
            {
                return;
            }

            var goodsCfg = GameApp.Instance().GetConfigReader()
                .GetRecord<GoodsConf_Goods_Record>(nameof(GoodsConf_Goods_Record.Id), _goodsEntity.GetIntProperty(GoodsIdProperty));
            _realCountdown = goodsCfg.HarvestTime;
            long endTime = stamp + timeCountdown;
            var attributeCount = _heroModule.GetAttributeCount(NpcAttributeType.Plant);
            // The Pro countdown, which also shows the plant attribute, is used only for harvest
            // times of at least 100 with a positive plant attribute boost.
            if (_realCountdown >= 100 && attributeCount != null && attributeCount.AttributeUp > 0)
            {
                _hasAttributes = true;
                Countdown.SetActive(false);
                CountdownPro.SetActive(true);
                CountdownPro.InitTimeCountdown(_realCountdown,endTime, TimerFinish);
                CountdownPro.SetPropertyType(NpcPropertyType.Plant,_realCountdown);
                CountdownPro.SetTickListener(OnTick);
            }
            else
            {
                _hasAttributes = false;
                CountdownPro.SetActive(false);
                Countdown.SetActive(true);
                Countdown.InitTimeCountdown(endTime, TimerFinish);
                Countdown.SetTickListener(OnTick);
            }
           
            // Runs one tick straight away with the remaining time, so the ad badge is correct
            // before the first countdown tick.
            OnTick(endTime - current);
        }

        /// <summary>
        /// Above or at the threshold the ad availability is queried on every tick; below it the
        /// badge is hidden once. With a threshold of 30, a tick at 45 queries and a tick at 20
        /// hides. Zero or negative ticks change nothing.
        /// </summary>
        private void OnTick(long countdown)
        {
            if (countdown <= 0)
            {
                return;
            }
            if (countdown >= _showAdMinSecond)
            {
                _isShowAd = AdvertisingUtils.CanShowAdvertising(AdvertisingType.BuildAd, _playerModule.UID);
                if (_isShowAd != Advertising.activeSelf)
                {
                    Advertising.SetActive(_isShowAd);
                }
            }
            else if (countdown < _showAdMinSecond && _isShowAd)
            {
                Advertising.SetActive(false);
                _isShowAd = false;
            }
        }

        /// <summary>
        /// Returns the goods id of the first reward of the crop's drop, or 0 with an error log when
        /// the end-goods pool is empty.
        /// </summary>
        private int GetEntityHarvestGoods()
        {
            string endGoodsPool = _goodsEntity.GetStringProperty(EndGoodsPoolProperty);
            var goodsId = _goodsEntity.GetIntProperty(GoodsIdProperty);
            if (string.IsNullOrEmpty(endGoodsPool))
            {
                Logger.Error(LogTagDef.View, "this Crop Not Drop,goodsId:{0}", goodsId);
                return 0;
            }
            var dropPool = endGoodsPool.Split('_');
            if (dropPool.Length  == 0)
            {
                Logger.Error(LogTagDef.View, "this Crop Not Drop Error,goodsId:{0}", goodsId);
                return 0;
            }
            // Only the first '_'-separated part is used, parsed as an invariant-culture double and
            // truncated, e.g. "3001_2" gives drop 3001.
            var dropId = (int) Convert.ToDouble(dropPool[0], CultureInfo.InvariantCulture);
            return DropUtils.GetDropRewardItems(dropId)[0].GoodsId;
        }

        /// <summary>
        /// Tells the goods module the crop has ripened, then hides the popup without recycling it.
        /// </summary>
        private void CropRipening()
        {
            _goodsModule.CropRiping(_goodsEntity);
            SetVisible(false);
        }
        
        private void TimerFinish()
        {
            SetVisible(false);
        }

        /// <summary>
        /// Felling opens the complete-immediately view rather than ripening the crop directly.
        /// </summary>
        [ComponentEvent("PanelBG/ButtonFelling")]
        public async UniTaskVoid OnBtnFellingClick()
        {
           await OpenCompleteImmediately();
        }

        /// <summary>
        /// The view is refreshed before the ripening call hides the popup.
        /// </summary>
        private async UniTaskVoid OnCompleteCallBack()
        {
            await UpdateView();
            CropRipening();
        }

        /// <summary>
        /// The top view gets the crop entity and is created with this popup's destroy token; its
        /// completion and ad-finish results come back through the two callbacks.
        /// </summary>
        private async UniTask OpenCompleteImmediately()
        {
            var completeImmediately = await View.CreateTopView<CompleteImmediately.CompleteImmediately>(GetDestroyCancellationToken(),_goodsEntity);
            completeImmediately.SetCompleteCallBack(OnCompleteCallBack);
            completeImmediately.SetPlayAdCallback(OnAdPlayingFinish);
        }
        /// <summary>
        /// Kills the tween, removes the localization handler added in OnOpen and recycles the Pro
        /// countdown popup before the base close.
        /// </summary>
        protected override bool OnClose()
        {
            _tween?.Kill();
            GameApp.Instance().GetLocalization().OnLocalize -= OnLanguageChange;
            CountdownPro.RecyclePopup();
            base.OnClose();
            return true;
        }

        /// <summary>
        /// Projects the world point through the scene camera into this view's local rect space,
        /// places the panel at that point plus the offset, then asks for an on-screen check of the
        /// panel.
        /// </summary>
        public override void SetPanelPosition(Vector3 wp, Vector2 offset)
        {
            var app = GameApp.Instance();
            var sp = app.SceneCamera.WorldToScreenPoint(wp);
            RectTransformUtility.ScreenPointToLocalPointInRectangle(Transform as RectTransform, sp, app.SceneCamera,
                out var lp);
            PanelBg.localPosition = lp + offset;
            SendCheckUIInScreenEvent(PanelBg as RectTransform);
        }

        /// <summary>
        /// The remaining time is the end time minus now when a begin stamp exists, otherwise the
        /// full countdown. The active countdown is cancelled so it does not fight the tween.
        /// Example: stamp 1000, countdown 600, now 1200 gives 400, and a reduction of 120 animates
        /// 400 down to 280 over 1.5 seconds.
        /// </summary>
        private void PlayTimeReduceAnimation(int reduceTime)
        {
            var currentTime = Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var stamp = _goodsEntity.GetLongProperty(BeginCountdownTimeProperty);
            var timeCountdown = _goodsEntity.GetIntProperty(TimeCountdownProperty);
            long countdown = stamp > 0  ? stamp+timeCountdown - currentTime : timeCountdown;
            var countdownAfterReduce = countdown - reduceTime;
            
            if (_hasAttributes)
            {
                CountdownPro.CancelTimeCountdown();
            }
            else
            {
                Countdown.CancelTimeCountdown();
            }
            _tween?.Kill();
            _tween = DOTween.To(() => countdown, x =>
            {
                if (_hasAttributes)
                {
                    CountdownPro.InitTime(_realCountdown,x);
                }
                else
                {
                    Countdown.InitTime(x,false);
                }
            }, countdownAfterReduce, 1.5f);
        }

        /// <summary>
        /// Recomputes the remaining time from the already lowered countdown property. If it is at
        /// or below zero the crop ripens; otherwise the countdown chosen in StartTimer restarts
        /// with end time now plus the remaining time.
        /// </summary>
        private void TimeReduceComplete()
        {
            var currentTime = Hotfix.Engine.Base.Singletons.Singleton<Hotfix.Engine.HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var stamp = _goodsEntity.GetLongProperty(BeginCountdownTimeProperty);
            var timeCountdown = _goodsEntity.GetIntProperty(TimeCountdownProperty);
            long countdown = stamp > 0  ? stamp+timeCountdown - currentTime : timeCountdown;

            if (countdown <= 0)
            {
                CropRipening();
                return;
            }
            long endTime = currentTime + countdown;
        
            if (_hasAttributes)
            {
                CountdownPro.InitTimeCountdown(_realCountdown,endTime, TimerFinish);
            }
            else
            {
                Countdown.InitTimeCountdown(endTime, TimerFinish);
            }
        }

        /// <summary>
        /// The animation reads the countdown before the property is lowered by subTime, so it
        /// starts from the old remaining time. The one-second delay is cancelled with the popup's
        /// destroy token, and the GameObject check skips the restart if the view is gone.
        /// </summary>
        private async UniTaskVoid OnAdPlayingFinish(int subTime)
        {
            var speedUpTime = _goodsEntity.GetIntProperty(TimeCountdownProperty);
            PlayTimeReduceAnimation(subTime);
            _goodsEntity.SetIntProperty(TimeCountdownProperty,speedUpTime - subTime);
            await UniTask.Delay(1000,cancellationToken:GetDestroyCancellationToken());
            if (GameObject == null)
            {
                return;
            }
            TimeReduceComplete();
        }

        /// <summary>
        /// A background click recycles the popup instead of only hiding it.
        /// </summary>
        [ComponentEvent("/")]
        public void OnBackgroudClick()
        {
            Recycle();
        }
        
        /// <summary>
        /// A panel click hides the popup and recycles the Pro countdown popup, leaving the popup
        /// itself unrecycled.
        /// </summary>
        [ComponentEvent("PanelBG")]
        public void CloseSelf()
        {
            CountdownPro.RecyclePopup();
            SetVisible(false);
        }
    }
}
