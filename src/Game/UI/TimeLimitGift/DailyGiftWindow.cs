/*
 * Shows purchasable gift packs in a horizontally snapping pager and runs their purchase flow.
 * DailyGiftWindow asks DailyGiftModule for the current gifts, builds one pagination toggle and one
 * DailyGiftPage per gift id, appends each page to the scroll snap, and keeps the previous/next
 * buttons in step with the centred panel. Each page shows its rewards, price and countdown and
 * calls the module's Purchase. It then plays reward effects, or for goods waits for a shipping
 * bubble event, and finally dispatches DailyGiftClose, which the window handles by playing its
 * closing animation and recycling itself. TimeLimitGiftPage follows the same flow for
 * TimeLimitGiftModule, and for activity gifts it adds two fixed reward slots, a confirm dialog and
 * a post-purchase dialog.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DanielLochner.Assets.SimpleScrollSnap;
using Game.Constant;
using Game.Core.Base.Event;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.TimeLimitGift;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using VEngine;
using vFrame.Core.Events;
using vFrame.UI;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Common;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.UI.TimeLimitGift.GiftClass;
using Hotfix.Game.UI.TimeLimitGift.GiftClass.GiftItem;
using Newtonsoft.Json;
using vFrame.Core.Loggers;
using vFrame.Core;
using Logger = vFrame.Core.Loggers.Logger;
using ViewEventType = Hotfix.Common.Constant.ViewDef.ViewEventType;

namespace Hotfix.Game.UI.TimeLimitGift
{ 
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/DailyGiftWindow.prefab")]
    [UIView("Window", false)]
    public class DailyGiftWindow : UIPanel
    {
        /// <summary>
        /// The module is the only source of the gift list used by InitPages.
        /// </summary>
        private readonly DailyGiftModule _dailyGiftModule = GetModule<DailyGiftModule>();
        /// <summary>
        /// Keyed by gift id. AddPage adds to this map and to _toggles together, so both hold the
        /// same keys, and a repeated gift id is ignored rather than added twice.
        /// </summary>
        private readonly Dictionary<int, DailyGiftPage> _pages = new Dictionary<int, DailyGiftPage>();
        private readonly Dictionary<int, GiftToggle> _toggles = new Dictionary<int, GiftToggle>();
        [Component("SafeArea/SnapView")]
        public SimpleScrollSnap ScrollSnap;
        [Component("SafeArea/SnapView")]
        public PointerEventDispatcher EventDispatcher;
        [Component("SafeArea/Pagination")]
        public UIToggleGroup ToggleGroup;
        [GameObject("SafeArea/ButtonPrevious")]
        public GameObject ButtonPrevious;
        [GameObject("SafeArea/ButtonNext")]
        public GameObject ButtonNext;

        /// <summary>
        /// A latch so the closing animation and Recycle run once, even when the background click,
        /// the close button and the DailyGiftClose event all fire.
        /// </summary>
        private bool _isClickClose;
        
        [Component("/")]
        public Animation Ani;
        
        /// <summary>
        /// Listeners are registered before the pages are built. If there are no gifts, this returns
        /// false without calling base.OnOpen and without logging the click event.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            EventDispatcher.onPointerClickEvent.AddListener(OnPointerClick);
            ScrollSnap.OnPanelCentered.AddListener(OnPanelCentered);
            var init = await InitPages();
            if (!init)
            {
                return false;
            }

            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>().LogClickTimeLimitPack();
            return await base.OnOpen(context);
        }
        
        /// <summary>
        /// Pages and toggles are recycled first, then the snap view and scroll listeners are
        /// detached, so a reopen registers them again from a clean state.
        /// </summary>
        protected override bool OnClose()
        {
            ClosePages();
            EventDispatcher.RemoveAllListeners();
            ScrollSnap.OnPanelCentered.RemoveAllListeners();
            return base.OnClose();
        }

        /// <summary>
        /// Hides Previous on the first panel and Next on the last. For example, with 3 panels,
        /// centring 0 shows only Next, centring 2 shows only Previous, and with a single panel both
        /// are hidden.
        /// </summary>
        private void UpdateNavigator()
        {
            ButtonPrevious.SetActive(ScrollSnap.CenteredPanel != 0);
            ButtonNext.SetActive(ScrollSnap.CenteredPanel != ScrollSnap.NumberOfPanels - 1);
        }
        
        private void OnPanelCentered(int centeredPanel,int selectedPanel)
        {
            UpdateNavigator();
        }

        /// <summary>
        /// Any click that reaches the snap view's pointer dispatcher closes the whole window.
        /// </summary>
        private void OnPointerClick(PointerEventData data)
        {
            Logger.Info(LogTagDef.View, "OnPointerClick");
            CloseSelf().Forget();
        }

        /// <summary>
        /// Pages are awaited one at a time, so panels and toggles are appended in the same order as
        /// the module's list. An empty list returns false, which makes OnOpen fail.
        /// </summary>
        private async UniTask<bool> InitPages()
        {
            var giftList = _dailyGiftModule.GetDailyGifts();
            if (giftList.Count <= 0)
            {
                return false;
            }

            foreach (var item in giftList)
            {
                await AddPage(item);
            }
            UpdateNavigator();
            return true;
        }

        /// <summary>
        /// The maps are cleared only after both loops, because a dictionary cannot be modified
        /// while it is being enumerated.
        /// </summary>
        private void ClosePages()
        {
            foreach (var page in _pages.Values)
            {
                page.Recycle();
            }

            foreach (var toggle in _toggles.Values)
            {
                toggle.Recycle();
            }

            _pages.Clear();
            _toggles.Clear();
        }

        /// <summary>
        /// The gift config's Interface value is inserted between "GiftPage" and ".prefab", so each
        /// gift chooses its own page prefab variant.
        /// </summary>
        private string GetInterface(DailyGiftInfo item)
        {
            return $"Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftPage{item.Config.Interface}.prefab";
        }

        /// <summary>
        /// The toggle is created before the page. The gift info is passed as the page's open
        /// context, and DailyGiftPage.OnOpen reads it back. Adding at index NumberOfPanels appends
        /// the page after every existing panel.
        /// </summary>
        private async UniTask AddPage(DailyGiftInfo item)
        {
            var giftId = item.GiftId;
            if (_pages.ContainsKey(giftId))
            {
                return;
            }
            var trans = ToggleGroup.transform;
            var toggle = await this.CreateSubView<GiftToggle>(trans);
            toggle.SetGroup(ToggleGroup);
            _toggles.Add(giftId, toggle);
            
            var ui = GetInterface(item);
            var panel = await this.CreateSubView<DailyGiftPage>(ScrollSnap.Content.transform,ui, false, item);
            ScrollSnap.Add(panel.GetRootTransform(), ScrollSnap.NumberOfPanels);
            _pages.Add(giftId, panel);
        }
        
        private void RemovePage(int giftId)
        {
            if (_toggles.TryGetValue(giftId, out var toggle))
            {
                toggle.Recycle();
                _toggles.Remove(giftId);
            }
            
            if (_pages.TryGetValue(giftId, out var page))
            {
                page.Recycle();
                _pages.Remove(giftId);
            }
        }

        /// <summary>
        /// This returns early when a close is already in progress or the view's GameObject is gone.
        /// The animation is tied to the destroy cancellation token, so Recycle runs only if the
        /// animation finishes without cancellation.
        /// </summary>
        private async UniTaskVoid CloseSelf()
        {
            if (_isClickClose || this.GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await Ani.PlayUntilFinished("WuZiLiBaoOff", GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// Raised by DailyGiftPage after a purchase finishes, either straight away or after the
        /// shipping bubble has moved.
        /// </summary>
        [Event(EventIdDef.DailyGiftClose)]
        public void OnClose(IEvent e)
        {
            CloseSelf().Forget();
        }

        [ComponentEvent("SafeArea/ButtonClose", ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf().Forget();
        }
    }

    /// <summary>
    /// One pager entry for a single daily gift. The open context must be a DailyGiftInfo, because
    /// every later method reads _item without a null check.
    /// </summary>
    public class DailyGiftPage: UIItem
    {
        private readonly PayModule _payModule = View.GetModule<PayModule>();
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly DailyGiftModule _dailyGiftModule = View.GetModule<DailyGiftModule>();

        private Timer _timer;
        /// <summary>
        /// Bubble id taken from the CreateShippingBubble event for this page's purchase, then
        /// handed to BubbleModule.
        /// </summary>
        private ulong _bubbleId;

        private DailyGiftInfo _item;
        
        [SubView("ImageBG/Content/ScrollView/Viewport/Content")]
        public UILayoutGroup<DailyGiftItem> ItemLayout;
        [Component("ImageBG/Content/ScrollView/Viewport/Content")]
        public RectTransform Content;
        [Component("ImageBG/Content/TimeBG/Text")]
        public UIText TimeText;
        [Component("ImageBG/Title")]
        public UIText TextTitle;
        [Component("ImageBG/Bottom/Tag/Text")]
        public UIText TagText;
        [GameObject("ImageBG/Content/GiftItemB1")]
        public GameObject GiftItemB1;
        [GameObject("ImageBG/Content/GiftItemB2")]
        public GameObject GiftItemB2;
        [Component("ImageBG/ReceiveButton/Cost")]
        public UIText TextCost;
        [Component("ImageBG/Content/NormalGift/Info")]
        public UIText TextInfo;
        [GameObject("ImageBG/ReceiveButton/Cost")]
        public GameObject GoCost;
        [GameObject("ImageBG/ReceiveButton/TextOutline")]
        public GameObject GoBuy;
        [GameObject("ImageBG/ReceiveButton/TextBought")]
        public GameObject GoBought;
        [GameObject("ImageBG/BubblePos")]
        public GameObject BubblePos;
        [Component("ImageBG/ReceiveButton")]
        public UIButton PurchaseBtn;
        
        /// <summary>
        /// The item-enabled callback must be set before UpdateView changes ItemCount and rebuilds,
        /// so each rebuilt slot receives its reward. TimeStart begins the countdown refresh after
        /// the first SetTime call inside UpdateView.
        /// </summary>
        protected override UniTask<bool> OnOpen(object context)
        {
            var item = context as DailyGiftInfo;
            _item = item;
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            UpdateView();
            TimeStart();
            return base.OnOpen(context);
        }

        /// <summary>
        /// Cancels the countdown timer so SetTime stops writing to this page once it is closed.
        /// </summary>
        protected override bool OnClose()
        {
            TimerStop();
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
        /// The layout passes the slot index, which is used directly as the index into RewardList.
        /// </summary>
        private async UniTaskVoid ItemEnabled(DailyGiftItem item,int index)
        {
            await item.Open(_item.RewardList[index]);
        }
        
        /// <summary>
        /// Daily gifts show all rewards through the layout group only. Both special slots stay
        /// hidden, and the tag text is written only when the config has a tag, so otherwise the
        /// prefab's text remains.
        /// </summary>
        private void UpdateView()
        {
            ItemLayout.ItemCount = _item.RewardList.Count;
            ItemLayout.ForceRebuildItems(false);
            GiftItemB1.SetActive(false);
            GiftItemB2.SetActive(false);
            TextTitle.text = string.IsNullOrEmpty(_item.Config.Name) ? "" : _item.Config.Name.GetLocalizedText();
            TextInfo.text = string.IsNullOrEmpty(_item.Config.Description)
                ? ""
                : _item.Config.Description.GetLocalizedText();

            if (!string.IsNullOrEmpty(_item.Config.Tag))
            {
                TagText.text = _item.Config.Tag;
            }

            var product = _payModule.GetProductInfo(_item.Config.PayId);
            // The store's localized price is used when a product is found. Otherwise Price is
            // treated as cents, so 499 becomes "$4.99", and 123456 becomes "$1,234.56" under a
            // culture that groups with commas.
            TextCost.text = product != null ? product.metadata.localizedPriceString : $"${_item.Config.Price / 100.0:N2}";
            
            // The module's availability check decides between the buyable and the already-bought
            // button state.
            if (_item.AvailableForPurchase())
            {
                PurchaseEnable();
            }
            else
            {
                PurchaseDisable();
            }
            // Fills the countdown at once so the text is correct before the first timer tick.
            SetTime();
        }

        /// <summary>
        /// Goes through the GameApp event dispatcher, and DailyGiftWindow.OnClose picks it up.
        /// </summary>
        private static void DailyGiftClose()
        {
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.DailyGiftClose);
        }
        
        /// <summary>
        /// A failed purchase, or a page destroyed while the purchase was awaited, leaves the view
        /// unchanged.
        /// </summary>
        [ComponentEvent("ImageBG/ReceiveButton", ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnPurchaseClick()
        {
            var ret = await _dailyGiftModule.Purchase(_item.GiftId, BubblePos.transform.position);
            if (!ret || this.GameObject == null)
            {
                return;
            }

            PurchaseSuccess();
        }

        /// <summary>
        /// Non-goods rewards fly from their layout slot at once. Goods are left for OnShipBubble,
        /// so the close here happens only when no reward is goods. For example, with rewards
        /// [coins, gems], effects start from slots 0 and 1 and the window closes; with [coins,
        /// goods], only slot 0 plays and the close waits for the bubble.
        /// </summary>
        private void PurchaseSuccess()
        {
            PurchaseDisable();

            var hasGoods = false;
            for (var i = 0; i < _item.RewardList.Count; i++)
            {
                Reward item = _item.RewardList[i];
                if (item.RewardType == RewardTypeDef.Goods)
                {
                    hasGoods = true;
                }
                else
                {
                    var eventCtx = new UIPlayEffectEventContext(Content.GetChild(i).position);
                    eventCtx.ResourcesContexts.Add(new ResourcesContext(item.GetResourceType(), item.Count));
                    vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, eventCtx);
                }
            }
            
            if (!hasGoods)
            {
                DailyGiftClose();
            }
        }

        /// <summary>
        /// Every open page receives this event, so the comparison with GiftIdBeingPurchased keeps
        /// all but the page being bought from reacting. The event context is unboxed as a ulong
        /// bubble id.
        /// </summary>
        [Event(EventIdDef.CreateShippingBubble)]
        public async UniTaskVoid OnShipBubble(IEvent e)
        {
            if (_dailyGiftModule.GiftIdBeingPurchased != _item.GiftId)
            {
                return;
            }

            _bubbleId = (ulong) e.GetContext();
            List<int> goodsIdList = new List<int>();
            foreach (var reward in _item.RewardList)
            {
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    goodsIdList.Add(reward.GoodsId);
                }
            }

            // Dispatches one UIMaterialAdd per goods id, from a slot in the reward layout toward
            // the bubble anchor.
            for (var i = 0; i < goodsIdList.Count; i++)
            {
                var context = new UIMaterialAddEventContext(Content.GetChild(i).position,
                    BubblePos.transform.position, goodsIdList[i], BubbleFromPart.DailyGift);
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.UIMaterialAdd, context);
            }
            
            // This waits 1000 ms on the Update loop so the fly-in can play. If the page is
            // destroyed first, the cancellation ends the method before the bubble moves or the
            // close is sent.
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());

            _bubbleModule.MoveBubbleToScene(_bubbleId);
            
            DailyGiftClose();
        }
        
        /// <summary>
        /// The handle is kept so TimerStop can cancel it on close.
        /// </summary>
        private void TimeStart()
        {
            _timer = AttachTimer(1, SetTime);
        }
        
        private void TimerStop()
        {
            if (_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }
        
        /// <summary>
        /// Remaining time is the module's shared disappear time minus the server timestamp, clamped
        /// at zero. For example, disappear 1000 and now 940 shows 60, while now 1010 gives -10 and
        /// shows 0.
        /// </summary>
        private void SetTime()
        {
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var endTime = _dailyGiftModule.GetDisappearTime() - now;
            endTime = Math.Max(endTime, 0);
            TimeText.text = endTime.TimeStampFormatCommon();
        }

        /// <summary>
        /// DailyGiftWindow uses this to hand the page to the scroll snap. The as cast yields null
        /// if the root transform is not a RectTransform.
        /// </summary>
        public RectTransform GetRootTransform()
        {
            return this.Transform as RectTransform;
        }
    }

    /// <summary>
    /// One pager entry for a time-limited gift built from a TimeLimitGiftObj. Activity gifts show
    /// two fixed reward slots and go through confirm and post-purchase dialogs, while other classes
    /// use the reward list and buy directly.
    /// </summary>
    public class TimeLimitGiftPage: UIItem
    {
        private readonly PayModule _payModule = View.GetModule<PayModule>();
        private readonly BubbleModule _bubbleModule = View.GetModule<BubbleModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = View.GetModule<TimeLimitGiftModule>();
        private readonly ActivityModule _activityModule = View.GetModule<ActivityModule>();

        private Timer _timer;
        private ulong _bubbleId;

        private TimeLimitGiftObj _item;
        
        /// <summary>
        /// The confirm dialog that is currently open. While it is set, further purchase clicks are
        /// ignored, and OnPurchase uses it to refresh and close after a purchase.
        /// </summary>
        private GiftConfirmDialog _dialog;
        
        [SubView("ImageBG/Content/ScrollView/Viewport/Content")]
        public UILayoutGroup<DailyGiftItem> ItemLayout;
        [Component("ImageBG/Content/ScrollView/Viewport/Content")]
        public RectTransform Content;
        [Component("ImageBG/Title")]
        public UIText TextTitle;
        [Component("ImageBG/Bottom/Tag/Text")]
        public UIText TagText;
        [Component("ImageBG/Content/TimeBG/Text")]
        public UIText TimeText;
        [SubView("ImageBG/Content/GiftItemB1")]
        public SpecialGiftItem GiftItemB1;
        /// <summary>
        /// Start position for every reward effect of an activity gift, because those rewards are
        /// not laid out in Content.
        /// </summary>
        [Component("ImageBG/Content/GiftItemB1")]
        public RectTransform GiftItemB1Trans;
        [SubView("ImageBG/Content/GiftItemB2")]
        public SpecialGiftItem GiftItemB2;
        [Component("ImageBG/ReceiveButton/Cost")]
        public UIText TextCost;
        [Component("ImageBG/Content/NormalGift/Info")]
        public UIText TextInfo;
        [GameObject("ImageBG/ReceiveButton/Cost")]
        public GameObject GoCost;
        [GameObject("ImageBG/ReceiveButton/TextOutline")]
        public GameObject GoBuy;
        [GameObject("ImageBG/ReceiveButton/TextBought")]
        public GameObject GoBought;
        [GameObject("ImageBG/BubblePos")]
        public GameObject BubblePos;
        [Component("ImageBG/ReceiveButton")]
        public UIButton PurchaseBtn;
        [Component("ImageBG/Content/NormalGift/ImageQuestion")]
        public UIButton QuestionBtn;
        
        /// <summary>
        /// The context must be a TimeLimitGiftObj. The callback is set before UpdateView for the
        /// same rebuild reason as in DailyGiftPage.
        /// </summary>
        protected override UniTask<bool> OnOpen(object context)
        {
            var item = context as TimeLimitGiftObj;
            _item = item;
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            UpdateView();
            TimeStart();
            return base.OnOpen(context);
        }

        /// <summary>
        /// Unlike DailyGiftPage, closing also moves any bubble recorded by OnShipBubble into the
        /// scene.
        /// </summary>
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
        /// Shows the bought state and replaces the info text with a localized key, but leaves the
        /// button interactable. A later click then reaches the already-purchased branch and opens
        /// GiftBuyDialog.
        /// </summary>
        private void PurchaseDisableBuy()
        {
            GoCost.SetActive(false);
            GoBuy.SetActive(false);
            GoBought.SetActive(true);
            TextInfo.text = "ID_7000046".GetLocalizedText();
        }

        /// <summary>
        /// The slot index maps straight to RewardList, as in DailyGiftPage.
        /// </summary>
        private async UniTaskVoid ItemEnabled(DailyGiftItem item,int index)
        {
            await item.Open(_item.RewardList[index]);
        }
        
        /// <summary>
        /// Title, description, tag, price and countdown are set for every class, then the activity
        /// class chooses the layout and button state.
        /// </summary>
        private void UpdateView()
        {
            TextTitle.text = string.IsNullOrEmpty(_item.Name) ? "" : _item.Name.GetLocalizedText();
            TextInfo.text = string.IsNullOrEmpty(_item.Desc)
                ? ""
                : _item.Desc.GetLocalizedText();

            if (!string.IsNullOrEmpty(_item.DiscountTag))
            {
                TagText.text = _item.DiscountTag;
            }

            var product = _payModule.GetProductInfo(_item.PayId);
            TextCost.text = product != null ? product.metadata.localizedPriceString : $"${_item.Price / 100.0:N2}";
            SetTime();

            // Activity gifts fill slots 1 and 2 from the same gift. ActivityModule decides whether
            // it is already bought, and the button state follows that result.
            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                ItemLayout.SetActive(false);
                GiftItemB1.SetActive(true);
                GiftItemB2.SetActive(true);
                GiftItemB1.SetData(_item,1);
                GiftItemB2.SetData(_item,2);
                QuestionBtn.gameObject.SetActive(true);
                if (_activityModule.HasPurchaseActGift(20,_item.GiftId))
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
                // Other classes show the reward list and are always presented as buyable when the
                // view refreshes.
                ItemLayout.SetActive(true);
                GiftItemB1.SetActive(false);
                GiftItemB2.SetActive(false);
                QuestionBtn.gameObject.SetActive(false);
                ItemLayout.ItemCount = _item.RewardList.Count;
                ItemLayout.ForceRebuildItems(false);
                PurchaseEnable();
            }
        }

        /// <summary>
        /// Dispatched on the GameApp event dispatcher after a purchase finishes.
        /// </summary>
        private static void TimeLimitGiftClose()
        {
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.TimeLimitGiftClose);
        }
        
        /// <summary>
        /// The question dialog receives the localized gift name, or an empty string when the name
        /// is missing.
        /// </summary>
        [ComponentEvent("ImageBG/Content/NormalGift/ImageQuestion", ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnQuestionClick()
        {
            await CreateTopView<GiftQuestionDialog>(GetDestroyCancellationToken(),
                string.IsNullOrEmpty(_item.Name) ? "" : _item.Name.GetLocalizedText());
        }
        
        /// <summary>
        /// Already-bought activity gifts only open GiftBuyDialog. Unbought ones open a confirm
        /// dialog whose confirm action is OnPurchase and whose close action clears _dialog. All
        /// other classes purchase straight away.
        /// </summary>
        [ComponentEvent("ImageBG/ReceiveButton", ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnPurchaseClick()
        {
            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                if (_activityModule.HasPurchaseActGift(20,_item.GiftId))
                {
                    var buyDialog = await CreateTopView<GiftBuyDialog>(GetDestroyCancellationToken(),_item);
                    return;
                }
                else
                {
                    if (_dialog != null)
                    {
                        return;
                    }
                    var dialog = await CreateTopView<GiftConfirmDialog>(GetDestroyCancellationToken(),_item);
                    _dialog = dialog;
                    _dialog.SetHandler(OnPurchase, OnCloseConfirmDialog);
                    return;
                }
            }
            
            await OnPurchase();
        }

        /// <summary>
        /// Clearing the reference allows the next click to open a new confirm dialog.
        /// </summary>
        private void OnCloseConfirmDialog()
        {
            _dialog = null;
        }
        private async UniTask OnPurchase()
        {
            //先调用支付 
            var ret = await _timeLimitGiftModule.Purchase(_item.GiftId, BubblePos.transform.position);
            if (!ret || this.GameObject == null)
            {
                return;
            }
            //支付成功调用购买成功 进行下一步操作，展示GiftBuy界面
            await PurchaseSuccess();
            // _dialog is set only on the activity confirm path. The view is refreshed so
            // ActivityModule's purchase state updates the button, and then the dialog is closed.
            if (_dialog != null)
            {
                UpdateView();
                _dialog.CloseSelf().Forget();
            }
        }

        /// <summary>
        /// Marks the page as bought, starts effects for non-goods rewards, and announces the gift
        /// id through GiftPurchaseSuccess. It closes at once only when nothing is goods, and for
        /// activity gifts it then awaits GiftBuyDialog.
        /// </summary>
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

            var hasGoods = false;
            for (var i = 0; i < _item.RewardList.Count; i++)
            {
                Reward reward = _item.RewardList[i];
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    hasGoods = true;
                }
                else
                {
                    // Activity gifts fly every effect from slot B1. Other classes fly from the
                    // layout child that has the same index as the reward.
                    var eventCtx = new UIPlayEffectEventContext((_item.GiftClass == TimeLimitGiftClass.ActGift
                        ? GiftItemB1Trans.transform
                        : Content.GetChild(i)).position);
                    eventCtx.ResourcesContexts.Add(new ResourcesContext(reward.GetResourceType(), reward.Count));
                    vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, eventCtx);
                }
            }
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GiftPurchaseSuccess, _item.GiftId);
            if (!hasGoods)
            {
                TimeLimitGiftClose();
            }

            if (_item.GiftClass == TimeLimitGiftClass.ActGift)
            {
                await CreateTopView<GiftBuyDialog>(GetDestroyCancellationToken(),_item);
            }
        }

        /// <summary>
        /// Filtered to the gift being bought, as in DailyGiftPage. A bubble id of 0 stops here, so
        /// no fly-in or close is sent and OnClose skips moving a bubble.
        /// </summary>
        [Event(EventIdDef.CreateShippingBubble)]
        public async UniTaskVoid OnShipBubble(IEvent e)
        {
            if (_timeLimitGiftModule.GiftIdBeingPurchased != _item.GiftId)
            {
                return;
            }

            _bubbleId = (ulong) e.GetContext();

            if (_bubbleId == 0)
            {
                return;
            }
            
            List<int> goodsIdList = new List<int>();
            foreach (var reward in _item.RewardList)
            {
                if (reward.RewardType == RewardTypeDef.Goods)
                {
                    goodsIdList.Add(reward.GoodsId);
                }
            }

            for (var i = 0; i < goodsIdList.Count; i++)
            {
                // The start position follows the same rule as the effects in PurchaseSuccess: slot
                // B1 for activity gifts, otherwise a layout child.
                var context = new UIMaterialAddEventContext(_item.GiftClass == TimeLimitGiftClass.ActGift
                        ? GiftItemB1Trans.transform.position
                        : Content.GetChild(i).position,
                    BubblePos.transform.position, goodsIdList[i], BubbleFromPart.TimeLimitGift);
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.UIMaterialAdd, context);
            }
            
            // This waits 1000 ms for the fly-in to play. Destroying the page cancels the wait,
            // which skips the bubble move and the close event.
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());

            _bubbleModule.MoveBubbleToScene(_bubbleId);
            
            TimeLimitGiftClose();
        }
        
        private void TimeStart()
        {
            _timer = AttachTimer(1, SetTime);
        }
        
        private void TimerStop()
        {
            if (_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }
        
        /// <summary>
        /// Remaining time is the duration minus the time elapsed since StartTime, clamped at zero.
        /// For example, StartTime 1000, ContinueTime 3600 and now 1600 give 3000; now 5000 gives
        /// -400 and shows 0.
        /// </summary>
        private void SetTime()
        {
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var endTime = _item.ContinueTime - (now - _item.StartTime);
            endTime = Math.Max(endTime, 0);
            TimeText.text = endTime.TimeStampFormatCommon();
        }

        /// <summary>
        /// The as cast yields null when the root transform is not a RectTransform.
        /// </summary>
        public RectTransform GetRootTransform()
        {
            return this.Transform as RectTransform;
        }
    }
}
