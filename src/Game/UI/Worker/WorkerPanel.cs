/*
 * Offers or reports a time-limited worker for the current scene. If the scene already has one, the
 * time panel counts down to its expiry on the server clock. Otherwise the buy panel is filled from
 * the first two artisan pay records of this scene. Each buy button runs the purchase and, on
 * success, plays a diamond reward effect from its reward image and then closes. The close, OK and
 * background clicks use the same animated close.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Scenes.Board;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Logger = vFrame.Core.Loggers.Logger;
using vFrame.UI;
using XlsxConvert.Auto.PayConf;
using UIText = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Worker
{
    [Asset("Assets/Bundles/UI/UIView/Worker/Prefabs/WorkerPanel.prefab")]
    [UIView("Window")]
    public class WorkerPanel : UIPanel
    {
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

        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        private readonly SceneModule _sceneModule = GetModule<SceneModule>();

        private readonly PayModule _payModule = GetModule<PayModule>();

        /// <summary>
        /// Artisan pay records of the current scene in config order; index 0 feeds the first button
        /// and index 1 the second.
        /// </summary>
        private List<PayConf_Artisan_Record> _recordList = new List<PayConf_Artisan_Record>();

        private long _timeStamp;
        
        /// <summary>
        /// Expiry stamp filled by ContainsBuyWorker and compared with the server stamp.
        /// </summary>
        private long _expireTimeStamp;

        private string _timeText;

        /// <summary>
        /// Set once both buy slots are filled; the buy handlers do nothing before that.
        /// </summary>
        private bool isInit;

        protected override async UniTask<bool> OnOpen(object context)
        {
            UpdateView();
            
            return await base.OnOpen(context);
        }

        private void UpdateView()
        {
            // A running worker shows the countdown, drawn once now and then refreshed by a
            // one-second timer.
            if (_sceneModule.CurrentScene.ContainsBuyWorker(out _expireTimeStamp))
            {
                PanelBuy.SetActive(false);
                PanelTime.SetActive(true);
                RefreshTime();
                AttachTimer(1, RefreshTime, null, true);
            }
            else
            {
                PanelBuy.SetActive(true);
                PanelTime.SetActive(false);
                var sceneId = _sceneModule.CurrentSceneId;
                // Every artisan record is visited and only those of the current scene are kept;
                // InitBuyPanel runs after each addition, so it fills the buttons once two records
                // are present.
                GameApp.Instance().GetConfigReader().TraverseAllRecord<PayConf_Artisan_Record>(
                    (record) =>
                    {
                        if (record.SceneId != sceneId)
                        {
                            return;
                        }
                        
                        _recordList.Add(record);

                        InitBuyPanel();
                    });
            }
        }

        private void InitBuyPanel()
        {
            // With fewer than two records the buy panel keeps its prefab text and isInit stays
            // false.
            if (_recordList.Count < 2)
            {
                return;
            }

            Logger.Info("InitBuyPanel diamond: {0}", _recordList[0].Diamond);
            _timeText = LocalizationUtils.GetLocalizedText("ID_WORKER_BUY_TIME");
            var productInfo = _payModule.GetProductInfo(_recordList[0].PayId);
            // Uses the store's price string when the pay module knows the product; otherwise the
            // config price is read as cents, so 499 gives "$ 4.99" in the current culture's number
            // format.
            TextBuy.text = productInfo != null ? productInfo.metadata.localizedPriceString : $"$ {(_recordList[0].Price / 100.0):N2}";
            // Duration label built from the record's time with the localized template.
            TextBuyTime.text = TimeFormatUtils.TimeStampFormat(_recordList[0].Time, _timeText);
            RewardText.text = $"+{_recordList[0].Diamond}";
            
            var productInfo2 = _payModule.GetProductInfo(_recordList[1].PayId);
            TextBuy2.text = productInfo2 != null ? productInfo2.metadata.localizedPriceString : $"$ {(_recordList[1].Price / 100.0):N2}";
            TextBuyTime2.text = TimeFormatUtils.TimeStampFormat(_recordList[1].Time, _timeText);
            RewardText2.text = $"+{_recordList[1].Diamond}";
            isInit = true;
        }
        
        private void RefreshTime()
        {
            _timeStamp = Singleton<HotfixApp>.Instance()
                .GetNetworkManager()
                .GetGameServerStamp();
            // Remaining time is the expiry minus the current server stamp.
            TextTime.text = TimeFormatUtils.TimeStampFormatNormal(_expireTimeStamp - _timeStamp);
        }

        [ComponentEvent("SafeArea/PanelBG/PanelBuy/ButtonBuy", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnBuyClick()
        {
            if (!isInit)
            {
                return;
            }
            
            // The count check makes sure index 0 is never read from an empty list.
            if (_recordList.Count < 1)
            {
                return;
            }
            
            var record = _recordList[0];
            // A false purchase result ends the handler with the panel left open; only success
            // plays the effect and closes.
            var flag = await _payModule.Purchase(EmShopType.Artisan,record.GiftId, ShippingExtraData.ToDefaultUI);
            if (!flag)
            {
                return;
            }
            
            // The diamond effect starts at the first reward image, with the record's diamond
            // amount.
            var eventContext = new UIPlayEffectEventContext(RewardImage.transform.position)
            {
                ResourcesContexts = {new ResourcesContext(ResourceType.Diamond, record.Diamond)}
            };
            GameApp.Instance().GetEventDispatcher().DispatchEvent(
                GameEvent.UIPlayEffect, eventContext);
            await CloseSelf();
        }
        
        [ComponentEvent("SafeArea/PanelBG/PanelBuy/ButtonBuy2", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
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
            // Same flow as the first button, using the second record and the second reward image.
            var record = _recordList[1];
            var flag = await _payModule.Purchase(EmShopType.Artisan,record.GiftId, ShippingExtraData.ToDefaultUI);
            if (!flag)
            {
                return;
            }
            
            var eventContext = new UIPlayEffectEventContext(RewardImage2.transform.position)
            {
                ResourcesContexts = {new ResourcesContext(ResourceType.Diamond, record.Diamond)}
            };
            GameApp.Instance().GetEventDispatcher().DispatchEvent(
                GameEvent.UIPlayEffect, eventContext);
            await CloseSelf();
        }

        /// <summary>
        /// The close button, the OK button on the time panel and the root object all close through
        /// the same animated path.
        /// </summary>
        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/PanelBG/PanelTime/ButtonOk", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await CloseSelf();
        }

        private async UniTask CloseSelf()
        {
            // Recycle waits for the close animation, which is bound to the panel's destroy
            // cancellation token.
            await Animation.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }
        
    }
}
