/*
 * Window for buying ad removal, shown in one of two states. If the player already owns it, the
 * time panel shows a countdown to expiry measured against server time. Otherwise the NOADS pay
 * config records are read, and the first two fill two offer buttons with price, duration and
 * diamond reward. A successful purchase rebuilds the view and dispatches NoAdsBegin once ownership
 * is active. It also fires a diamond reward effect from the bought offer's icon. Every close path
 * plays a closing animation before the panel is recycled.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Game;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Scenes.Board;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.PayConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.NoAds
{
    [Asset("Assets/Bundles/UI/UIView/NoAds/Prefabs/NoAdsPanel.prefab")]
    [UIView("Window", false)]
    public class NoAdsPanel : UIPanel
    {
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly PayModule _payModule = GetModule<PayModule>();

        /// <summary>
        /// Filled in config traversal order: index 0 backs the first button and index 1 the second.
        /// </summary>
        private List<PayConf_NOADS_Record> _recordList = new List<PayConf_NOADS_Record>();

        public readonly List<Reward> RewardFirstList = new List<Reward>();
        public readonly List<Reward> RewardSecondList = new List<Reward>();
        
        private long _timeStamp;
        private long _expireTimeStamp;
        private string _timeText;

        /// <summary>
        /// Set only after both offers are filled; the buy handlers ignore clicks until then.
        /// </summary>
        private bool isInit = false;
        /// <summary>
        /// True only while the countdown is shown, so RefreshTime triggers a rebuild only when
        /// ownership lapses in that state.
        /// </summary>
        private bool isBegin = false;
        
        [Component("/")]
        public Animation Animation;
        [GameObject("SafeArea/PanelBG/PanelBuy")]
        public GameObject PanelBuy;
        [GameObject("SafeArea/PanelBG/PanelTime")]
        public GameObject PanelTime;
        [Component("SafeArea/PanelBG/PanelBuy/ButtonBuy/TextContent")]
        public UIText TextBuy;
        [Component("SafeArea/PanelBG/PanelBuy/Reward/Text")]
        public UIText RewardText;
        [Component("SafeArea/PanelBG/PanelBuy/Reward/Image")]
        public UIImage RewardImage;
        [Component("SafeArea/PanelBG/PanelBuy/ButtonBuy/Text")]
        public UIText TextBuyTime;

        [Component("SafeArea/PanelBG/PanelBuy/ButtonBuy2/TextContent")]
        public UIText TextBuy2;
        [Component("SafeArea/PanelBG/PanelBuy/ButtonBuy2/Text")]
        public UIText TextBuyTime2;
        [Component("SafeArea/PanelBG/PanelBuy/Reward2/Text")]
        public UIText RewardText2;
        [Component("SafeArea/PanelBG/PanelBuy/Reward2/Image")]
        public UIImage RewardImage2;

            [Component("SafeArea/PanelBG/PanelTime/ImageTime/TextTime")]
        public UIText TextTime;
        protected override UniTask<bool> OnOpen(object context)
        {
            UpdateView();
            return base.OnOpen(context);
        }

        private void UpdateView()
        {
            _expireTimeStamp = 0;
            if (_playerModule.HasBuyNoAds(out _expireTimeStamp))
            {
                PanelBuy.SetActive(false);
                PanelTime.SetActive(true);
                // Called once directly so the countdown text is correct before the first timer
                // tick.
                RefreshTime();
                AttachTimer(1f, RefreshTime, null, true, false);
                isBegin = true;
            }
            else
            {
                PanelBuy.SetActive(true);
                PanelTime.SetActive(false);

                // The list is not cleared here, so a rebuild appends the records again after the
                // existing ones; only indexes 0 and 1 are read.
                Singleton<GameApp>.Instance().GetConfigReader().TraverseAllRecord<PayConf_NOADS_Record>((record) => { _recordList.Add(record); });

                InitBuyPanel();
                isBegin = false;
            }
            Logger.Info("expireTime: {0}", _playerModule.NoAdsExpireTime);
        }

        private void InitBuyPanel()
        {
            // With fewer than two records, the buttons keep their prefab text and isInit stays
            // false, which disables buying.
            if(_recordList.Count < 2)
            {
                return;
            }
                
            Logger.Info("InitBuyPanel diamond: {0}", _recordList[0].Diamond);
            _timeText = LocalizationUtils.GetLocalizedText("ID_NOADS_BUY_TIME");

            Product product = _payModule.GetProductInfo(_recordList[0].PayId);
            // When the store has no product info, Price is shown in hundredths; for example, 499
            // becomes "$ 4.99".
            TextBuy.text = product != null ? product.metadata.localizedPriceString : $"$ {_recordList[0].Price / 100.0:N2}";
            TextBuyTime.text = TimeFormatUtils.TimeStampFormat(_recordList[0].Time, _timeText);
            RewardText.text = $"+{_recordList[0].Diamond}";

            Product product2 = _payModule.GetProductInfo(_recordList[1].PayId);
            TextBuy2.text = product2 != null ? product2.metadata.localizedPriceString : $"$ {_recordList[1].Price / 100.0:N2}";
            TextBuyTime2.text = TimeFormatUtils.TimeStampFormat(_recordList[1].Time, _timeText);
            RewardText2.text = $"+{_recordList[1].Diamond}";

            isInit = true;
        }
        
        private void RefreshTime()
        {
            // Uses server time, so the countdown does not depend on the device clock.
            _timeStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Remaining time is the expiry minus now; for example, an expiry of 1000 with now at
            // 940 formats a remaining 60.
            TextTime.text = TimeFormatUtils.TimeStampFormatNormal(_expireTimeStamp - _timeStamp);

            // The rebuild sets isBegin to false, so this branch runs only once per lapse.
            if (!_playerModule.HasBuyNoAds(out long _) && isBegin)
            {
                UpdateView ();
            }
        }
        
        [ComponentEvent("SafeArea/PanelBG/PanelBuy/ButtonBuy")]
        public async UniTaskVoid OnBtnBuyClick()
        {
            if (!isInit)
            {
                return;
            }
            if (_recordList.Count < 1)
            {
                return;
            }

            var data = _recordList[0];
            
            // A failed or cancelled purchase returns false and leaves the panel unchanged.
            if (await _payModule.Purchase(ShopTypeDef.NoAds, data.GiftId, ShippingExtraData.ToDefaultUI))
            {
                // Rebuilds the view, which switches to the countdown panel if the purchase granted
                // ownership.
                UpdateView();

                if (_playerModule.HasBuyNoAds(out long _))
                {
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.NoAdsBegin);
                }

                // The effect starts at the reward icon's world position and carries the diamond
                // count of the bought record.
                var context = new UIPlayEffectEventContext(RewardImage.transform.position);
                context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Diamond,data.Diamond));
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BoardShowResourcesEffect, context);
            }
        }
        
        [ComponentEvent("SafeArea/PanelBG/PanelBuy/ButtonBuy2")]
        public async UniTaskVoid OnBtnBuyClick2()
        {
            if (!isInit)
            {
                return;
            }
            if (_recordList.Count < 2)
            {
                return;
            }

            // Same flow as the first button, using the second record and the second reward icon.
            var data = _recordList[1];

            if (await _payModule.Purchase(ShopTypeDef.NoAds, data.GiftId, ShippingExtraData.ToDefaultUI))
            {
                UpdateView();

                if (_playerModule.HasBuyNoAds(out long _))
                {
                    Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.NoAdsBegin);
                }

                var context = new UIPlayEffectEventContext(RewardImage2.transform.position);
                context.ResourcesContexts.Add(new ResourcesContext(ResourceType.Diamond, data.Diamond));
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BoardShowResourcesEffect, context);
            }
        }

        /// <summary>
        /// The close button, the time panel's OK button and the root all close the panel.
        /// </summary>
        [ComponentEvent("SafeArea/PanelBG/ButtonClose")]
        [ComponentEvent("SafeArea/PanelBG/PanelTime/ButtonOk")]
        [ComponentEvent("/")]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await CloseSelf();
        }

        private async UniTask CloseSelf()
        {
            // Recycling waits for the closing animation; the destroy token cancels that wait if
            // the view is destroyed first.
            await Animation.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }
    }
}
