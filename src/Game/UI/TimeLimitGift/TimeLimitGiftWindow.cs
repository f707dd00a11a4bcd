/*
 * Shows a time-limited gift offer as a window: title, description, discount tag, price, countdown,
 * and either a reward list or, for activity gifts, two special entries. A purchase goes through
 * TimeLimitGiftModule.Purchase; activity gifts first pass through a confirm dialog.
 * PurchaseSuccess then plays effects for non-goods rewards and broadcasts the success. If the gift
 * holds goods, closing waits: CreateShippingBubble supplies a bubble id and starts material
 * animations toward BubblePos, and UIMaterialAddComplete moves the bubble into the scene and
 * closes the window. The _isClose flag is shared across this flow to gate CloseSelf.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Hotfix.Common;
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
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.TimeLimitGift.GiftClass;
using Hotfix.Game.UI.TimeLimitGift.GiftClass.GiftItem;
using UnityEngine;  
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/TimeLimitGifWindow1.prefab")]
    [UIView("Window")]
    public class TimeLimitGiftWindow : UIPanel
    {
        #region 模块

        /// <summary>
        /// Modules are fetched once when the window is constructed and reused by every handler
        /// below.
        /// </summary>
        private readonly PayModule _payModule = GetModule<PayModule>();
        private readonly BubbleModule _bubbleModule = GetModule<BubbleModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
       
        #endregion

        #region Component

        [Component("/")]
        public Animation Ani;
        [SubView("SafeArea/GiftPage/ImageBG/Content/ScrollView/Viewport/Content")]
        public UILayoutGroup<DailyGiftItem> ItemLayout;
        [Component("SafeArea/GiftPage/ImageBG/Content/ScrollView/Viewport/Content")]
        public RectTransform Content;
        [Component("SafeArea/GiftPage/ImageBG/Content/TimeBG/Text")]
        public UIText TimeText;
        [Component("SafeArea/GiftPage/ImageBG/Title")]
        public UIText TextTitle;
        [Component("SafeArea/GiftPage/ImageBG/Bottom/Tag/Text")]
        public UIText TagText;
        [SubView("SafeArea/GiftPage/ImageBG/Content/GiftItemB1")]
        public SpecialGiftItem GiftItemB1;
        [Component("SafeArea/GiftPage/ImageBG/Content/GiftItemB1")]
        public RectTransform GiftItemB1Trans;
        [SubView("SafeArea/GiftPage/ImageBG/Content/GiftItemB2")]
        public SpecialGiftItem GiftItemB2;
        [Component("SafeArea/GiftPage/ImageBG/ReceiveButton/Cost")]
        public UIText TextCost;
        [Component("SafeArea/GiftPage/ImageBG/Content/NormalGift/Info")]
        public UIText TextInfo;
        [GameObject("SafeArea/GiftPage/ImageBG/ReceiveButton/Cost")]
        public GameObject GoCost;
        [GameObject("SafeArea/GiftPage/ImageBG/ReceiveButton/TextOutline")]
        public GameObject GoBuy;
        [GameObject("SafeArea/GiftPage/ImageBG/ReceiveButton/TextBought")]
        public GameObject GoBought;
        [GameObject("SafeArea/GiftPage/ImageBG/BubblePos")]
        public GameObject BubblePos;
        [Component("SafeArea/GiftPage/ImageBG/ReceiveButton")]
        public UIButton PurchaseBtn;
        [GameObject("SafeArea/GiftPage/ImageBG/ButtonClose")]
        public GameObject ButtonClose;
        [Component("SafeArea/GiftPage/ImageBG/Content/NormalGift/ImageQuestion")]
        public UIButton QuestionBtn;
        #endregion

        #region Field
        
        /// <summary>
        /// Gate checked by CloseSelf. True means a close has already started, or has been deferred
        /// by PurchaseSuccess until BubbleToScene clears it.
        /// </summary>
        private bool _isClose = false;
        private Timer _timer;
        /// <summary>
        /// Zero means no shipping bubble has arrived. OnShipBubble sets it, and both OnClose and
        /// BubbleToScene move that bubble into the scene.
        /// </summary>
        private ulong _bubbleId;
        private TimeLimitGiftObj _item;
        /// <summary>
        /// Holds the open confirm dialog so that a second purchase click does not open another one;
        /// OnCloseConfirmDialog clears it.
        /// </summary>
        private GiftConfirmDialog _dialog;
        /// <summary>
        /// Created on first use by OpenAndShowInfoPanel, then only shown again; the panel hides
        /// itself.
        /// </summary>
        TimtLimitGiftInfoPanel _timeLimitGiftInfoPanel;
        #endregion

        protected override UniTask<bool> OnOpen(object context)
        {
            var item = context as TimeLimitGiftObj;
            _item = item;
            // The item callback is set before UpdateView assigns ItemCount, so entries built by
            // the rebuild read this gift's rewards.
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            UpdateView();
            // UpdateView has already called SetTime once, so the time text is filled before the
            // first one-second tick.
            TimeStart();
            return base.OnOpen(context);
        }
        protected override bool OnClose()
        {
            TimerStop();
            if (_bubbleId > 0)
            {
                _bubbleModule.MoveBubbleToScene(_bubbleId);
            }
            return base.OnClose();
        }
        
        private void PurchaseEnable()
        {
            GoCost.SetActive(true);
            GoBuy.SetActive(true);
            GoBought.SetActive(false);
            PurchaseBtn.interactable = true;
        }
        
        private void PurchaseDisable()
        {
            GoCost.SetActive(false);
            GoBuy.SetActive(false);
            GoBought.SetActive(true);
            PurchaseBtn.interactable = false;
        }
        /// <summary>
        /// Unlike PurchaseDisable, this leaves the button interactable. A later click on an already
        /// bought activity gift therefore reaches the GiftBuyDialog branch of OnBtnPurchaseClick.
        /// It also replaces the info text.
        /// </summary>
        private void PurchaseDisableBuy()
        {
            GoCost.SetActive(false);
            GoBuy.SetActive(false);
            GoBought.SetActive(true);
            TextInfo.text = LocalizationUtils.GetLocalizedText("ID_7000046");
        }
        private async  UniTaskVoid ItemEnabled(DailyGiftItem item, int index)
        {
            await item.Open(_item.RewardList[index]);
        }

        #region 界面逻辑
        private void UpdateView()
        {
            ButtonClose.SetActive(true);
            TextTitle.text = string.IsNullOrEmpty(_item.Name) ? "" : LocalizationUtils.GetLocalizedText(_item.Name);
            TextInfo.text = string.IsNullOrEmpty(_item.Desc) ? "" : LocalizationUtils.GetLocalizedText(_item.Desc);
            if (!string.IsNullOrEmpty(_item.DiscountTag))
            {
                TagText.text = _item.DiscountTag;
            }
            var productInfo = _payModule.GetProductInfo(_item.PayId);
            // Uses the store's localized price when the pay module knows the product. Otherwise
            // Price is divided by 100 and shown with two decimals, e.g. 499 shows as $4.99.
            TextCost.text = productInfo != null ? productInfo.metadata.localizedPriceString : string.Format("${0:N2}", _item.Price / 100.0);
            SetTime();
            // Activity gifts hide the list and show two special entries, passed slots 1 and 2.
            // Their bought state comes from the activity module's purchase record.
            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                ItemLayout.SetActive(false);
                GiftItemB1.SetActive(true);
                GiftItemB2.SetActive(true);
                GiftItemB1.SetData(_item,1);
                GiftItemB2.SetData(_item,2);
                QuestionBtn.gameObject.SetActive(true);
                if (_activityModule.HasPurchaseActGift(20, _item.GiftId))
                {
                    PurchaseDisableBuy();
                }
                else
                {
                    PurchaseEnable();
                }
            }
            else
            {
                ItemLayout.SetActive(true);
                GiftItemB1.SetActive(false);
                GiftItemB2.SetActive(false);
                QuestionBtn.gameObject.SetActive(false);
                ItemLayout.ItemCount = _item.RewardList.Count;
                ItemLayout.ForceRebuildItems();
                // Non-activity gifts always start out purchasable here.
                PurchaseEnable();
            }
        }
        private async UniTaskVoid CloseSelf()
        {
            // Repeated close requests return here, so the disappear animation and Recycle run
            // once.
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            // Recycle waits for the animation; the wait is tied to the view's destroy token.
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }
        [ComponentEvent("SafeArea/GiftPage/ImageBG/Content/NormalGift/ImageQuestion", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnQuestionClick()
        {
            await View.CreateTopView<GiftQuestionDialog>(GetDestroyCancellationToken(), string.IsNullOrEmpty(_item.Name) ? "" : LocalizationUtils.GetLocalizedText(_item.Name));
        }         
        [ComponentEvent("SafeArea/GiftPage/ImageBG/ReceiveButton", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnPurchaseClick()
        {
            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                // An activity gift that is already recorded as bought only opens GiftBuyDialog and
                // starts no new purchase.
                if (_activityModule.HasPurchaseActGift(20, _item.GiftId))
                {
                    await View.CreateTopView<GiftBuyDialog>(GetDestroyCancellationToken(), _item);
                    return;
                }
                if (_dialog != null)
                {
                    return;
                }
                var dlg = await View.CreateTopView<GiftConfirmDialog>(GetDestroyCancellationToken(), _item);
                _dialog = dlg;
                // The dialog's confirm action runs OnPurchase; its close action clears _dialog.
                _dialog.SetHandler(OnPurchase, OnCloseConfirmDialog);
            }
            else
            {
                await OnPurchase();
            }
        }
        private void OnCloseConfirmDialog()
        {
            _dialog = null;
        }
        
        private async UniTask OnPurchase()
        {
            bool success = await _timeLimitGiftModule.Purchase(_item.GiftId, BubblePos.transform.position);
            // A null GameObject means the window was destroyed during the purchase await, so no UI
            // is touched.
            if(!success||GameObject==null)
            {
                return;
            }
            await PurchaseSuccess();
            // _dialog is set only on the confirm-dialog path. The view is refreshed so the
            // activity gift's state is read again from the purchase record, then the dialog is
            // closed.
            if (_dialog != null)
            {
                UpdateView();
                _dialog.CloseSelf().Forget();
            }
        }
        private async UniTask PurchaseSuccess()
        {
            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                PurchaseDisableBuy();
            }
            else
            {
                PurchaseDisable();
            }
            // Non-goods rewards play their effect right away. Goods rewards are animated later by
            // OnShipBubble, so any goods reward delays the close.
            bool hasOtherGoods = false;
            for (int index = 0; index < _item.RewardList.Count; index++)
            {
                Reward reward = _item.RewardList[index];
                if (reward.RewardType != RewardTypeDef.Goods)
                {
                    UIPlayEffectEventContext context = new UIPlayEffectEventContext
                        ((_item.GiftClass == TimeLimitGiftClass.ActGift ? GiftItemB1Trans : Content.GetChild(index)).position, 0)
                    {
                        ResourcesContexts = { new ResourcesContext(reward.GetResourceType(), reward.Count) }
                    };
                    vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, context);
                }
                else
                {
                    hasOtherGoods = true;
                }
            }
            
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GiftPurchaseSuccess, _item.GiftId);

            // Without goods the window closes now. With goods, _isClose = true turns every
            // CloseSelf, including the close buttons, into a no-op until BubbleToScene resets it.
            if (!hasOtherGoods)
            {
                CloseSelf().Forget();
            }
            else
            {
                _isClose = true;
            }

            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                // For activity gifts, GiftBuyDialog opens after the close has been started or
                // deferred.
                await View.CreateTopView<GiftBuyDialog>(GetDestroyCancellationToken(), _item);
            }
        }
        [Event(EventIdDef.CreateShippingBubble)]
        public void OnShipBubble(IEvent e)
        {
            // The event is broadcast, so only a window whose gift is the one being purchased
            // reacts.
            if (_timeLimitGiftModule.GiftIdBeingPurchased != _item.GiftId)
            {
                return;
            }
            // The context is unboxed as ulong; any other context type throws here.
            _bubbleId = (ulong)e.GetContext();
            var goodsIds = new List<int>();
            foreach (var reward in _item.RewardList)
            {
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    goodsIds.Add(reward.GoodsId);
                }
            }
            // Each goods reward sends one material animation to BubblePos, tagged TimeLimitGift so
            // BubbleToScene can match its completion. The n-th goods reward starts from the n-th
            // Content child, or from the first special entry for activity gifts.
            for (int index = 0; index < goodsIds.Count; index++)
            {
                Vector3 fromPos = _item.GiftClass == TimeLimitGiftClass.ActGift ? GiftItemB1Trans.transform.position : Content.GetChild(index).position;
                UIMaterialAddEventContext context = new UIMaterialAddEventContext(fromPos, BubblePos.transform.position, goodsIds[index], BubbleFromPart.TimeLimitGift);
                vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIMaterialAdd, context);
            }
        }
        [Event(EventIdDef.UIMaterialAddComplete)]
        public void BubbleToScene(IEvent e)
        {
            // Completion events from other sources are ignored.
            if ((BubbleFromPart)e.GetContext() != BubbleFromPart.TimeLimitGift)
            {
                return;
            }
            if (_bubbleId > 0)
            {
                _bubbleModule.MoveBubbleToScene(_bubbleId);
            }
            // Clears the deferral set in PurchaseSuccess so this CloseSelf actually runs.
            _isClose = false;
            CloseSelf().Forget();
        }
        #endregion
        private async UniTask<bool> OpenAndShowInfoPanel()
        {
            bool bSuccess = true;
            // Only the first call creates the panel under this window's Transform; later calls
            // reuse it.
            if (_timeLimitGiftInfoPanel == null)
            {
                _timeLimitGiftInfoPanel = await CreateSubView<TimtLimitGiftInfoPanel>(Transform);
                bSuccess = _timeLimitGiftInfoPanel != null;
                
            }
            _timeLimitGiftInfoPanel.SetVisible(true); 
           return bSuccess;
        }

        
        [ComponentEvent("SafeArea/GiftPage/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // For a one-off gift, this button opens the info panel instead of closing the window.
            if (_item.GiftClass == TimeLimitGiftClass.OnceGift)
            {
                await OpenAndShowInfoPanel();
            }
            else
            {
                CloseSelf().Forget();
            }
        }
        
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnCloseOutsideClick()
        {
            // Clicks on the root behave exactly like the close button.
            if (_item.GiftClass == TimeLimitGiftClass.OnceGift)
            {
                await OpenAndShowInfoPanel();
            }
            else
            {
                CloseSelf().Forget();
            }
        }

        #region 定时器
        private void TimeStart()
        {
            // There is no immediate tick here, because UpdateView's SetTime call covers the first
            // second.
            _timer = AttachTimer(1f, SetTime);
        }
        private void TimerStop()
        {
            if (_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }
        private void SetTime()
        {
            var now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // Same formula as the gift item. For example, ContinueTime 600, StartTime 100 and now
            // 800 give 600 - 700 = -100, so the expiry path runs.
            long time = _item.ContinueTime - (now - _item.StartTime);
            if (time <= 0)
            {
                RefreshTimeEnd();
                return;
            }
            time=Math.Max(time,0);
            TimeText.text = TimeFormatUtils.TimeStampFormatCommon(time);
        }
        private void RefreshTimeEnd()
        {
            TimerStop();
            // GiftTimeEnd is dispatched with no context; the window does not close itself here.
            vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GiftTimeEnd, null);
        }
        #endregion

    } // End Class
} // End Namespace
