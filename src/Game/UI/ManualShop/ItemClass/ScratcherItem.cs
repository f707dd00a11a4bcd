/*
 * Draws a scratch-card entry of the shop list, with countdowns, an optional rewarded-ad gate and
 * guide-arrow registration. OnOpen starts a timer that keeps calling SetTime, and OnRefresh stores
 * the item and redraws it. Both swap the ad cost icon to the no-ads texture when the player has
 * bought no-ads. The receive button either dispatches the receive event directly or first plays a
 * rewarded ad, depending on a config switch and a per-player prefs flag. SetTime writes that flag
 * to 1 after a watched ad and resets it to 0 while the card has not started. OnClose cancels the
 * timer and unregisters the guide arrow.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Common;
using Game.Utils;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Player;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Button = UnityEngine.UI.Button;
using GameApp = Game.GameApp;
using PlayerModule = Hotfix.Game.Modules.Player.PlayerModule;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.ManualShop.ItemClass
{
    public class ScratcherItem : UIItem
    {
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();
        
        /// <summary>
        /// The latest item. SetTime reads it on every tick, so it must be set before countdowns can
        /// show.
        /// </summary>
        private ManualShopItemObj _shopItemObj;

        /// <summary>
        /// The key is stored per player UID. A value of 1 means an ad was already watched for the
        /// current card, and 0 means one is still needed.
        /// </summary>
        private const string PrefsKeyNameAdFlag = "ScratcherItemAdFlag";
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        // 刮刮卡
        [GameObject("NormalContent")]
        public GameObject ScratcherNormal;

        [GameObject("OverContent/LeftTime")]
        public GameObject ScratcherLeftTimeContent;

        [Component("NormalContent/GetNumBG/Name")]
        public UIText ScratcherNormalName;

        [GameObject("OverContent")]
        public GameObject ScratcherOver;

        [Component("OverContent/Name")]
        public UIText ScratcherOverName;
        [GameObject("NormalContent/TimeContent")]
        public GameObject TimeContent;
        
        [GameObject("NormalContent/BadgeBG/EFF_TiLiShop1")]
        public GameObject EffLightObj;
        [GameObject("NormalContent/EFF_TiLiShop1_1")]
        public GameObject EffSparkleObj;


        [Component("OverContent/LeftTime/TimeContent/Text")]
        public UIText ScratcherActiveTime;

        [Component("NormalContent/TimeContent/Text")]
        public UIText ScratcherDisappearTime;

        [Component("NormalContent/ReceiveButton")]
        public Transform ReceiveButton;

        [Component("NormalContent/ReceiveButton/TextOutline")]
        public Transform TextOutline;

        [Component("NormalContent/ReceiveButton/AD")]
        public Transform AD;

        [Component("NormalContent/ReceiveButton/AD/CostItem")]
        public UIImage ADCostItemImage;

        [Component("NormalContent/ItemImage")]
        public UIImage NormalImage;
        [Component("OverContent/ItemImage")]
        public UIImage OverImage;

        /// <summary>
        /// Held so that TimeStart never creates a second timer and OnClose can cancel this one.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// TimeStart runs before any awaited load, so the countdown begins even while the no-ads
        /// icon is still loading.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            TimeStart();

            if (_playerModule.HasBuyNoAds(out _))
            {
                ADCostItemImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }
            
            await base.OnOpen(context);
            
            return true;
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            var shopItemObj = context as ManualShopItemObj;
            
            InitSet(shopItemObj);

            if (_playerModule.HasBuyNoAds(out _))
            {
                ADCostItemImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }

            await base.OnRefresh(context);
            return true;
        }

        /// <summary>
        /// Restores the default layout. The left-time block is shown again here because the
        /// Disappear state hides it.
        /// </summary>
        private void Reset()
        {
            ScratcherNormal.SetActive(true);
            ScratcherLeftTimeContent.SetActive(true);
            ScratcherOver.SetActive(false);
        }

        #region EventHandle
        /// <summary>
        /// The ad is skipped when the ad switch is off or the flag is 1. Otherwise, a failed ad
        /// returns without dispatching and shows one of two notifications. A successful ad
        /// increments the ad count, stores the flag as 1 when the switch is still on, and then
        /// dispatches the receive event.
        /// </summary>
        [ComponentEvent("NormalContent/ReceiveButton", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [UsedImplicitly]
        public async UniTaskVoid ScratcherReceive()
        {
            // The flag stays 0 when ads are off. The check below then relies on the openAD
            // condition instead.
            var playerFlag = 0;
            var configReader = GameApp.Instance().GetConfigReader();
            bool openAD = FunctionUtils.GetIntValue((int)FunctionOpenDef.ScratcherAddress) == (int)MarketOperatingState.OpenAD;
            if (openAD)
            {
                playerFlag = PlayerPrefsUtils.GetInt(PrefsKeyNameAdFlag,_playerModule.UID);
            }
            
            if (playerFlag == 1 || !openAD)
            {
                GameApp.Instance().GetEventDispatcher()
                    .DispatchEvent(GameEvent.ManualShop_ReceiveScratcher, _shopItemObj);
                return;
            }
            
            // The ad type is set before the ad is shown.
            _playerModule.AdType = AdvertisingType.ScratcherAd;
            // The destroy cancellation token ties the awaited ad to this entry's lifetime.
            var isSuccess = await Singleton<HotfixApp>.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            if(isSuccess != AdImplementCode.Success)
            {
                // ReplayFail gets the no-ad message. Every other non-success code gets the general
                // failure message.
                if (isSuccess == AdImplementCode.ReplayFail)
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                return;
            }
            _playerModule.AddPlayAdCount();
            // 如果广告开启，记录已播放
            if (FunctionUtils.GetIntValue((int)FunctionOpenDef.ScratcherAddress) == (int)MarketOperatingState.OpenAD)
            {
                PlayerPrefsUtils.SetInt(PrefsKeyNameAdFlag,_playerModule.UID, 1);
                // The prefs are saved at once, so the flag is written to storage right after the
                // ad.
                PlayerPrefsUtils.Save();
            }
            
            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(GameEvent.ManualShop_ReceiveScratcher, _shopItemObj);
        }
        #endregion

        private void InitSet(ManualShopItemObj shopItemObj)
        {
            // The effects are shown only while the card is Active.
            EffLightObj.SetActive(shopItemObj.Card.Status == EmActionShopCardStatus.Active);
            EffSparkleObj.SetActive(shopItemObj.Card.Status == EmActionShopCardStatus.Active);
            // The item must be stored before SetInfo, because SetTime reads the field rather than
            // its argument.
            SaveObj(shopItemObj);
            
            SetInfo(_shopItemObj);

            RegisterElement();
        }

        private void SaveObj(ManualShopItemObj shopItemObj)
        {
            _shopItemObj = shopItemObj;
        }

        private void SetInfo(ManualShopItemObj shopItemObj)
        {
            Reset();
            
            ScratcherSet(shopItemObj);
            
            // The level-locked and over-locked steps leave the panels set by ScratcherSet
            // unchanged.
            if (shopItemObj.StateType == ManualShopItemStateType.LevelLocked)
            {
                LevelLockedSet(shopItemObj);
                return;
            }

            if (shopItemObj.StateType == ManualShopItemStateType.OverLocked)
            {
                OverLockedSet(shopItemObj);
            }
        }

        /// <summary>
        /// The three status checks are exclusive. Active shows the normal panel, NotStart the over
        /// panel with its start countdown, and Disappear the over panel without its countdown. Any
        /// other status keeps the Reset layout.
        /// </summary>
        private void ScratcherSet(ManualShopItemObj shopItemObj)
        {
            ScratcherNormalName.text = LocalizationUtils.GetLocalizedText(shopItemObj.NameLocalizeId);
            ScratcherOverName.text = ScratcherNormalName.text;
            NormalImage.sprite = LoadAsset<UnityEngine.Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/ManualShop/Textures/", shopItemObj.IconPath));
            OverImage.sprite = NormalImage.sprite;
            // Normal
            if (shopItemObj.Card.Status == EmActionShopCardStatus.Active)
            {
                ScratcherNormal.SetActive(true);
                ScratcherOver.SetActive(false);
            }

            // NotStart
            if (shopItemObj.Card.Status == EmActionShopCardStatus.NotStart)
            {
                ScratcherNormal.SetActive(false);
                ScratcherOver.SetActive(true);
            }

            // Disappear
            if (shopItemObj.Card.Status == EmActionShopCardStatus.Disappear)
            {
                ScratcherNormal.SetActive(false);
                ScratcherOver.SetActive(true);
                ScratcherLeftTimeContent.SetActive(false);
            }

            // The first SetTime call draws the countdown text right away instead of waiting for
            // the next timer tick.
            SetTime();
        }

        private void OverLockedSet(ManualShopItemObj shopItemObj)
        {
            
        }
        
        private void LevelLockedSet(ManualShopItemObj shopItemObj)
        {
            
        }

        /// <summary>
        /// The guard keeps repeated opens from stacking timers. RemoveTimer clears the field so a
        /// later TimeStart can attach a new one.
        /// </summary>
        private void TimeStart()
        {
            //开始计时
            if (_timer != null) return;
            //先刷一次
            SetTime();
            _timer = AttachTimer(1, SetTime);
        }

        /// <summary>
        /// Redraws the panels and countdowns from the card status and the server time. It returns
        /// early when no item has been stored yet.
        /// </summary>
        private void SetTime()
        {
            if (_shopItemObj == null) return;
            var nowTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var continueTime = _shopItemObj.Card.ContinueTime; 
            // Normal
            if (_shopItemObj.Card.Status == EmActionShopCardStatus.Active)
            {
                ScratcherNormal.SetActive(true);
                ScratcherOver.SetActive(false);
                // When ContinueTime is 0 or less, no disappear countdown is shown.
                if (continueTime > 0L)
                {
                    TimeContent.SetActive(true);
                    continueTime += FunctionUtils.GetIntValue((int)FunctionOpenDef.ManualShopScratcher);
                    
                    // The offset comes from the ManualShopScratcher function value. For example,
                    // ContinueTime 1000, offset 3600 and server time 2000 give 1000 + 3600 − 2000
                    // = 2600, and the clamp turns any negative result into 0.
                    var disappearTime = continueTime - nowTime;
                    disappearTime = Math.Max(disappearTime, 0L);
                    
                    ScratcherDisappearTime.text = TimeFormatUtils.TimeStampFormat(disappearTime);
                }
                else
                {
                    TimeContent.SetActive(false);
                }
                var configReader = GameApp.Instance().GetConfigReader();
                // With ads on, a flag of 0 shows the ad badge and any other value shows the plain
                // label. With ads off, the plain label is always shown.
                if (FunctionUtils.GetIntValue((int)FunctionOpenDef.ScratcherAddress) == (int)MarketOperatingState.OpenAD)
                {
                    var playerFlag = PlayerPrefsUtils.GetInt(PrefsKeyNameAdFlag,_playerModule.UID);
                    TextOutline.gameObject.SetActive(playerFlag != 0);
                    AD.gameObject.SetActive(playerFlag == 0);
                }
                else
                {
                    TextOutline.gameObject.SetActive(true);
                    AD.gameObject.SetActive(false);
                }
            }

            // NotStart
            if (_shopItemObj.Card.Status == EmActionShopCardStatus.NotStart)
            {
                ScratcherNormal.SetActive(false);
                ScratcherOver.SetActive(true);

                // The start countdown uses the same pattern with the ScratcherStart offset. For
                // example, ContinueTime 500, offset 100 and server time 550 give 50.
                continueTime += FunctionUtils.GetIntValue((int)FunctionOpenDef.ScratcherStart);
                var activeTime = continueTime - nowTime;
                activeTime = Math.Max(activeTime, 0L);
                
                ScratcherActiveTime.text = TimeFormatUtils.TimeStampFormat(activeTime);
                // The flag is reset to 0 on every tick while the card has not started, so the next
                // Active period asks for an ad again when ads are on.
                PlayerPrefsUtils.SetInt(PrefsKeyNameAdFlag,_playerModule.UID, 0);
                PlayerPrefsUtils.Save();
            }

            // Disappear
            if (_shopItemObj.Card.Status == EmActionShopCardStatus.Disappear)
            {
                ScratcherNormal.SetActive(false);
                ScratcherOver.SetActive(true);
                // A disappeared card hides its countdown block. Reset shows it again on the next
                // refresh.
                ScratcherLeftTimeContent.SetActive(false);
            }
        }

        private void RemoveTimer()
        {
            // Safe to call twice. The field is cleared so that TimeStart can create a new timer
            // later.
            if (_timer == null) return;
            Timer.Cancel(_timer);
            _timer = null;
        }

        protected override bool OnClose()
        {
            RemoveTimer();
            UnRegisterElement();
            return base.OnClose();
        }

        /// <summary>
        /// Only Scratcher items register their receive button with the guide arrow module.
        /// UnRegisterElement uses the same type check so that both calls stay paired.
        /// </summary>
        private void RegisterElement()
        {
            var guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
            if (_shopItemObj.Type != ManualShopItemType.Scratcher)
            {
                return;
            }
            
            guideTipsArrowModule.RegisterElement(GuideTipsArrowUIElement.BuyPhysicalScratchButton, ReceiveButton);
        }

        private void UnRegisterElement()
        {
            var guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
            if (_shopItemObj.Type != ManualShopItemType.Scratcher)
            {
                return;
            }
            
            guideTipsArrowModule.UnRegisterElement((int)GuideTipsArrowUIElement.BuyPhysicalScratchButton);
        }
    }
}
