/*
 * Bubble over a goods entity that shows a worker countdown through a TimeCountdownItem, an ad
 * button and a free-finish button. UpdateView computes the finish stamp from entity properties 216
 * and 215 and starts the countdown. Each tick runs OnTick to toggle the buttons, and the end of
 * the countdown hides the bubble. PlayTimeReduceAnimation stops the timer, tweens the shown time
 * down and blocks OnFreeClick until TimeReduceComplete restarts the countdown from fresh entity
 * values. OnOpen must run first, because the other methods read the entity it stores.
 */
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.UI;
using Game.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/WorkerCountDownPopup.prefab")]
    public class WorkerCountDownPopup : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        [GameObject("ButtonFree")]
        public GameObject ButtonFree;
        [SubView("ImageTimeBG")]
        public TimeCountdownItem Countdown;
        [GameObject("ImageAdvertising")]
        public GameObject Advertising;
        [Component("ImageAdvertising/Image")]
        public UIImage AdvertisingImage;

        private GoodsEntity _entity;
        /// <summary>
        /// Felling times at or below this stay time count as free, and free finishes wait only this
        /// long.
        /// </summary>
        private readonly int _workerStayTime = 3;
        private bool _fellingTimeIsFree;
        private Action _freeActionCallBack;

        private int _showAdMinSecond;
        private bool _isShowAd;
        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        private Sprite oldSprite;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;
            Countdown.SetTickListener(OnTick);
            _showAdMinSecond = FunctionUtils.GetIntValue(54);
            _isShowAd = Advertising.activeInHierarchy;

            //Ads Image
            oldSprite = AdvertisingImage.sprite;
            // The sprite found at open is kept so OnNoAdsEnd can restore it after a no-ads period.
            if (_playerModule.HasBuyNoAds(out _))
            {
                AdvertisingImage.sprite =await LoadAssetAsync<Sprite>(NoAdsImage);
            }
            return true;
        }

        protected override bool OnClose()
        {
            _tween?.Kill();
            return base.OnClose();
        }

        public void UpdateView()
        {
            long workerStopTime = _entity.GetLongProperty(216);
            int fellingTimeProperty = _entity.GetIntProperty(215);
            // && binds tighter than ||, so this is free when the worker has stopped with zero
            // felling time, or when the felling time is at most _workerStayTime. For example, stop
            // stamp 1000 and felling 2 give a finish of 1003.
            _fellingTimeIsFree = workerStopTime > 0 && fellingTimeProperty == 0 || fellingTimeProperty <= _workerStayTime;
            long finishTime = workerStopTime + (_fellingTimeIsFree ? _workerStayTime : fellingTimeProperty);
            Countdown.InitTimeCountdown(finishTime, BuildComplete);
        }

        private void OnTick(long countdown)
        {
            //广告按钮
            if (countdown >= _showAdMinSecond)
            {
                // While at least _showAdMinSecond remains, availability is rechecked every tick
                // and the button changes only when it differs; below that threshold it is hidden
                // once.
                _isShowAd = AdvertisingUtils.CanShowAdvertising(AdvertisingType.BuildAd, _playerModule.UID);
                if (_isShowAd != Advertising.activeInHierarchy)
                {
                    Advertising.SetActive(_isShowAd);
                }
            }
            else if (countdown < _showAdMinSecond && _isShowAd)
            {
                Advertising.SetActive(false);
                _isShowAd = false;
            }
            //倒计时
            Countdown.SetVisible(!_fellingTimeIsFree);
            //免费按钮
            ButtonFree.SetActive(countdown <= FunctionUtils.GetIntValue(14) && !_fellingTimeIsFree);
        }

        private void BuildComplete()
        {
            Countdown.CancelTimeCountdown();
            SetVisible(false);
        }

        public void OnFreeButtonClick(Action action)
        {
            _freeActionCallBack = action;
        }

        private bool _isClickLocked;
        private Tween _tween;

        public void PlayTimeReduceAnimation(int reduceTime)
        {
            _isClickLocked = true;
            long current = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long workerStopTime = _entity.GetLongProperty(216);
            int fellingTimeProperty = _entity.GetIntProperty(215);
            // A positive stop stamp gives stop plus felling minus now, otherwise the full felling
            // time. With stop 1000, felling 60, now 1030 and reduceTime 20, the tween runs from 30
            // to 10 over 1.5 seconds.
            long countdown = workerStopTime > 0 ? workerStopTime + fellingTimeProperty - current : fellingTimeProperty;
            long toCountdown = countdown - reduceTime;
            Countdown.CancelTimeCountdown();
            _tween?.Kill();
            _tween = DOTween.To(() => countdown, x =>
            {
                // Passing false keeps the background width fixed during the tween, and the free
                // button follows each intermediate value.
                Countdown.InitTime(x, false);
                ButtonFree.SetActive(x <= FunctionUtils.GetIntValue(14));
            }, toCountdown, 1.5f);
        }

        public void TimeReduceComplete()
        {
            long current = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            long workerStopTime = _entity.GetLongProperty(216);
            int fellingTimeProperty = _entity.GetIntProperty(215);
            // This holds a remaining span; adding current turns it back into an end stamp for
            // InitTimeCountdown.
            long finishTime = workerStopTime > 0 ? workerStopTime + fellingTimeProperty - current : fellingTimeProperty;
            //建好了?
            if (finishTime <= 0)
            {
                BuildComplete();
                return;
            }
            long toFinishTime = current + finishTime;
            Countdown.InitTimeCountdown(toFinishTime, BuildComplete);
            _isClickLocked = false;
        }

        [ComponentEvent("ButtonFree")]
        public void OnFreeClick()
        {
            if (_isClickLocked)
            {
                return;
            }
            // This check uses the raw stop stamp plus felling time, without the free rule from
            // UpdateView, and refuses while more than GetIntValue(14) remains.
            long finishTime = _entity.GetLongProperty(216) + _entity.GetIntProperty(215);
            long current = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            int fellingFree = FunctionUtils.GetIntValue(14);
            if (finishTime - current > fellingFree)
            {
                Logger.Warning(LogTagDef.View, "Felling Tree Not Can Complete!! time Not Arrive");
                return;
            }
            _freeActionCallBack?.Invoke();
            BuildComplete();
        }

        [Event(EventIdDef.NoAdsBegin)]
        public async UniTaskVoid OnNoAdsBegin(IEvent e)
        {
            // Swapping the sprite on these events keeps the ad image in step with the no-ads state
            // while the popup is open.
            AdvertisingImage.sprite = await LoadAssetAsync<Sprite>(NoAdsImage);
        }

        [Event(EventIdDef.NoAdsEnd)]
        public void OnNoAdsEnd(IEvent e)
        {
            AdvertisingImage.sprite = oldSprite;
        }
    }
}
