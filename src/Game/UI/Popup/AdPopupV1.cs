/*
 * Shows an ad image whose visibility follows the remaining time until an end time. The end time
 * and ad type arrive in an AdPopupV1Context through OnRefresh, which parses them and restarts a
 * timer with interval 1. OnOpen records the image's initial visibility, reads the hide threshold
 * from FunctionUtils, and swaps the icon if no-ads is active. On each tick the remaining time is
 * the end time minus the server stamp. At or above the threshold, the image shows only if an ad of
 * that type can be shown for the player. Below it the image is hidden once, and at zero the timer
 * stops. Closing stops the timer.
 */
using System.Diagnostics.CodeAnalysis;
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Components.Attributes;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Common.Utils;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    /// <summary>
    /// Immutable payload for OnRefresh; EndTime is in the same units as the game server stamp,
    /// since the two are subtracted.
    /// </summary>
    public class AdPopupV1Context
    {
        public readonly long EndTime;
        public readonly AdvertisingType AdType;
        public AdPopupV1Context(long endTime,AdvertisingType adType)
        {
            EndTime = endTime;
            AdType = adType;
        }
    }
    
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/AdPopupV1.prefab")]
    public class AdPopupV1 : UIObject
    {
        private const string NoAdsImage = "Assets/Bundles/UI/UIView/Popup/Textures/CommonBubble2-2.png";
        private Sprite oldSprite;
        
        [Engine.UI.Attributes.GameObject("ImageAdvertising")] 
        public GameObject Advertising;

        [Component("ImageAdvertising/Image")]
        public UIImage AdImage;
        
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        
        private Timer _timer;
        private long _endTime;
        private AdvertisingType _adType;
        private int _showAdMinSecond;  //小于这个时间后隐藏广告
        /// <summary>
        /// Seeded from the image's active state in OnOpen; once it is false, the below-threshold
        /// branch stops calling SetActive on every tick.
        /// </summary>
        private bool _isShowAd; 
        
        private void ParseContext(object context)
        {
            // A direct cast, so the context must be an AdPopupV1Context; any other type throws
            // InvalidCastException.
            var content = (AdPopupV1Context)context;
            _endTime = content.EndTime;
            _adType = content.AdType;
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _isShowAd = Advertising.activeSelf;
            _showAdMinSecond = FunctionUtils.GetIntValue(54);
            oldSprite = AdImage.sprite;
            if (_playerModule.HasBuyNoAds(out _))
            {
                AdImage.sprite = await this.LoadAssetAsync<Sprite>(NoAdsImage);
            }

            return true;
        }

        protected override bool OnClose()
        {
            // Stops the timer so ticks cannot run after the popup has closed.
            StopTimer();
            return base.OnClose();
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            // Parsing must come before StartTimer so the first tick uses the new end time; each
            // refresh restarts the timer.
            ParseContext(context);
            StartTimer();
            return base.OnRefresh(context);
        }

        private void StartTimer()
        {
            StopTimer();
            _timer = AttachTimer(1f, OnTick);
        }

        private void OnTick()
        {
            var serverStamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // E.g. end 1100, threshold 30: at server 1050 the remaining time is 50, so the ad
            // shows if allowed; at 1080 it is 20, so the ad hides; at 1100 it is 0, so the timer
            // stops and visibility is left as it was.
            var countdown = _endTime - serverStamp;
            if (countdown <= 0)
            {
                StopTimer();
                return;
            }
            if (countdown >= _showAdMinSecond)
            {
                _isShowAd = AdvertisingUtils.CanShowAdvertising(_adType, _playerModule.UID);
                // SetActive is called only when the wanted state differs from the current one.
                if (_isShowAd != Advertising.activeSelf)
                {
                    Advertising.SetActive(_isShowAd);
                }
            }
            else if (countdown < _showAdMinSecond && _isShowAd)
            {
                // Hidden once below the threshold; _isShowAd turning false keeps later ticks out
                // of this branch.
                Advertising.SetActive(false);
                _isShowAd = false;
            }
        }

        private void StopTimer()
        {
            _timer?.Cancel();
            _timer = null;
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
    }
}
