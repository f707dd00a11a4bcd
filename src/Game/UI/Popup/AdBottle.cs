/*
 * Shows a bottle icon that becomes claimable once the bottle-ad cooldown for the player's UID has
 * run out. RefreshTimeUpdate reads the remaining time. While it is positive, the bottle is hidden,
 * TimeBg shows a countdown updated by a timer with interval 1, and clicks are ignored. Once it
 * reaches zero, the timer stops and the bottle shows. A click then opens the FetchImmediatelyV1
 * view. OnRefreshTime hands back to RefreshTimeUpdate when the countdown ends, and an
 * AdBottleReceived event restarts the cycle. No-ads events swap the ad icon and restore the sprite
 * saved at open.
 */
using System.Diagnostics.CodeAnalysis;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Components.Attributes;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/AdBottle.prefab")]
    public class AdBottle : UIObject
    {
        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        /// <summary>
        /// Captured in OnOpen before any swap so NoAdsEnd can put the prefab's own sprite back.
        /// </summary>
        private Sprite oldSprite;
        /// <summary>
        /// Only RefreshTimeUpdate sets it; it starts false, so clicks do nothing until a refresh
        /// finds the countdown finished.
        /// </summary>
        private bool isCanRecv;  //是否可领取
        private Timer _timer;

        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        [Component("ImageBottle/Image")]
        public UIImage AdBottleImage;

        [Component("ImageBottle/Image/Image")]
        public UIImage AdImage;
        
        [Component("ImageBottle/TimeBg")]
        public UIImage TimeBg;
        
        [Component("ImageBottle/TimeBg/Text")]
        public UIText TimeBgText;

        [SuppressMessage("ReSharper", "UnusedMember.Local")]
        [ComponentEvent("ImageBottle", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnClick()
        {
            if (!isCanRecv)
            {
                return;
            }

            await View.CreateTopView<CompleteImmediately.FetchImmediatelyV1>(GetDestroyCancellationToken());
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Saved before the no-ads check below, otherwise a player who already bought no-ads
            // would "restore" the no-ads sprite.
            oldSprite = AdImage.sprite;
            if (_playerModule.HasBuyNoAds(out _))
            {
                AdImage.sprite = await this.LoadAssetAsync<Sprite>(NoAdsImage);
            }
            InitTimeUpdate();
            return true;
        }

        [Event(global::Game.Constant.EventIdDef.NoAdsBegin)]
        public async UniTaskVoid OnNoAdsBegin(IEvent e)
        {
            AdImage.sprite = await this.LoadAssetAsync<Sprite>(NoAdsImage);
        }

        [Event(global::Game.Constant.EventIdDef.NoAdsEnd)]
        public void OnNoAdsEnd(IEvent e)
        {
            AdImage.sprite = oldSprite;
        }

        [Event(global::Game.Constant.EventIdDef.AdBottleReceived)]
        public void OnBottleReceived(IEvent e)
        {
            RefreshTimeUpdate();
        }

        protected void InitTimeUpdate()
        {
            RefreshTimeUpdate();
        }

        private void RefreshTimeUpdate()
        {
            // If the remaining time cannot be read, timer, visibility and isCanRecv all keep their
            // current state.
            if (!AdvertisingUtils.TryGetShowAdvertisingLeftTime(AdvertisingType.BottleAd, _playerModule.UID, out var countdown))
            {
                return;
            }
            if (countdown > 0)
            {
                // The text is filled at once so the first interval isn't blank, and any old timer
                // is stopped before a new one is attached, keeping a single timer running.
                OnRefreshTime();
                StopTimer();
                _timer = AttachTimer(1, OnRefreshTime);
                isCanRecv = false;
                TimeBg.transform.gameObject.SetActive(true);
                AdBottleImage.transform.gameObject.SetActive(false);
            }
            else
            {
                // Countdown at or below zero: no timer is needed, and the bottle becomes visible
                // and claimable.
                StopTimer();
                isCanRecv = true;
                TimeBg.transform.gameObject.SetActive(false);
                AdBottleImage.transform.gameObject.SetActive(true);
            }
        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer?.Cancel();
                _timer = null;
            }
        }

        private void OnRefreshTime()
        {
            if (!AdvertisingUtils.TryGetShowAdvertisingLeftTime(AdvertisingType.BottleAd, _playerModule.UID, out var countdown))
            {
                return;
            }
            if (countdown > 0)
            {
                // Positive time is shown through TimeStampFormatNormal2; the visible parts are not
                // switched here.
                TimeBgText.text = TimeFormatUtils.TimeStampFormatNormal2(countdown);
            }
            else
            {
                // At zero, RefreshTimeUpdate stops this timer and swaps the countdown for the
                // claimable bottle.
                RefreshTimeUpdate();
            }
        }
    }
}
