/*
 * Shows one order and its details: the target goods, the NPC head, up to three required materials,
 * the reward items and a live countdown, above a scrolling list of all placed orders. SetData
 * pulls the order id, details, materials, rewards and remaining time from OrderModule. UpdateView
 * loads the sprites and starts a one-second timer, and UpdateMaterial fills the material slots.
 * Any action that changes the order (a list click, make, speed-up, free speed-up, events) runs
 * SetData before Refresh, and runs UpdateMaterial when materials may differ. Button visibility
 * comes from the OrderState and the seconds left.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Facebook.Unity;
using Game.Constant;
using Game.Core.Configs;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.Shop;
using Hotfix.Game.UI.Task;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;
using Sequence = DG.Tweening.Sequence;
using Spine.Unity;
using TweenSettingsExtensions = DG.Tweening.TweenSettingsExtensions;
using XlsxConvert.Auto.GoodsConf;
using XlsxConvert.Auto.NpcConf;
using GameApp = Game.GameApp;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/OrderPage.prefab")]
    public class OrderPage : UIItem
    {
        /// <summary>
        /// Order shown on the page; a negative id makes UpdateView hide the content and show
        /// ImageNone.
        /// </summary>
        private int _orderId;
        private OrderDetails _orderDetails;
        /// <summary>
        /// Index-aligned with the three material slots; slots at or beyond Count are hidden by
        /// UpdateMaterial.
        /// </summary>
        private List<OrderMaterial> _orderMaterials = new List<OrderMaterial>();
        /// <summary>
        /// Reward item ids, read by index as RewardContent enables each entry.
        /// </summary>
        private List<int> _completeRewardItems = new List<int>();
        /// <summary>
        /// Ids of all placed orders, read by index as OrderContent enables each entry.
        /// </summary>
        private List<int> _allOrderDetails = new List<int>();
        private const string _headIconDir = "Assets/Bundles/UI/UICommon/Npc/";
        /// <summary>
        /// {0} receives OrderLabel2.png while an Order activity is valid, otherwise OrderLabel.png.
        /// </summary>
        private const string DirPath = "Assets/Bundles/UI/UIView/Order/Textures/{0}";
        /// <summary>
        /// Seconds left when SetData ran; it only decides whether StartTimer attaches the ticking
        /// timer, since UpdateTimer recomputes the time on every tick.
        /// </summary>
        private long _coolDownTime;
        private Timer _timer;
        /// <summary>
        /// Set for the whole make sequence so a second Make click is ignored; SetData resets it, so
        /// switching orders also clears it.
        /// </summary>
        private bool _isFlying;
        /// <summary>
        /// Width in seconds of the window in which the free speed-up button shows; read once when
        /// the page is constructed.
        /// </summary>
        private int _freeTimes = FunctionUtils.GetIntValue(14);
        /// <summary>
        /// {0} receives the material count, so an order with 3 materials plays "DingDanGouMai3".
        /// </summary>
        private const string _animationName = "DingDanGouMai{0}";
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";
        private readonly OrderModule _orderModule = GetModule<OrderModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly MaterialModule _materialModule = GetModule<MaterialModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        /// <summary>
        /// Holds the opposite of the currency state last applied to ImageIcon; starting true means
        /// an inactive converter keeps the prefab icon and only an actual change reloads the
        /// sprite.
        /// </summary>
        private bool _isDiamond = true;
        
        /// <summary>
        /// Static material slots; the copies under MaterialContent below are the ones the make
        /// animation moves.
        /// </summary>
        [SubView("ImageContext/TopPart/ImageBG/MaterialContentStatic/MaterialItem${range}", 1, 3)]
        public List<MaterialItem> MaterialItems;
        [SubView("ImageContext/TopPart/ImageBG/MaterialContent/MaterialItem${range}", 1, 3)]
        public List<MaterialItem> MaterialAnimationItems;
        [Component("ImageContext/TopPart/ImageBG/MaterialContent")]
        public Transform MaterialContent;
        /// <summary>
        /// Transforms of the same slots, switched on or off by UpdateMaterial.
        /// </summary>
        [Component("ImageContext/TopPart/ImageBG/MaterialContentStatic/MaterialItem${range}",1,3)]
        public List<Transform> MaterialGameItems;
        [Component("ImageContext/TopPart/ImageBG/MaterialContent/MaterialItem${range}",1,3)]
        public List<Transform> MaterialGameAnimationItems;
        [Component("ImageContext/TopPart/ImageBG/TargetGoods/ImageTargetGoods")]
        public UIImage TargetGoods;
        [Component("ImageContext/TopPart/ImageBG/TargetGoods/ImageComplete")]
        public Transform ImageComplete;
        /// <summary>
        /// TargetGoods object, replayed as an effect when making starts.
        /// </summary>
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/TargetGoods")]
        public GameObject Effect;
        [Component("ImageContext/TopPart/ImageBG/TargetGoods")]
        public Transform TargetPos;
        [SubView("ImageContext/TopPart/ImageBG/Tip/RewardContent/Viewport/Content")]
        public UILayoutGroup<FoodRewardItem> RewardContent;
        [Component("ImageContext/TopPart/ImageBG/ImageHead/ImageHead")]
        public UIImage ImageHead;
        [Component("ImageContext/TopPart/ImageBG")]
        public UIImage ImageBg;
        [Component("ImageContext/TopPart/ImageBG/Tip/ButtonSpeed/TextPay")]
        public UIText TextPay;
        [Component("ImageContext/TopPart/ImageBG/Tip/ImageCountdown/TextTime")]
        public UIText TextTime;
        [Component("ImageContext")]
        public Transform ImageContext;
        [Component("ImageNone")]
        public Transform ImageNone;
        [SubView("ImageContext/GridScrollView/Viewport/Content")]
        public UILayoutGroup<OrderItem> OrderContent;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonSpeed")]
        public GameObject ButtonSpeed;
        [Component("ImageContext/TopPart/ImageBG/Tip/ButtonSpeed/ImageIcon")]
        public UIImage ImageIcon;
        [Component("ImageContext/TopPart/ImageBG/Tip/ButtonSpeed/TextOldTime")]
        public UIText TextOldTime;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonMake")]
        public GameObject ButtonMake;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonComplete")]
        public GameObject ButtonComplete;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonComplete1")]
        public GameObject ButtonComplete1;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonCompleteAd")]
        public GameObject ButtonCompleteAd;
        [Component("ImageContext/TopPart/ImageBG/Tip/ButtonCompleteAd/Image")]
        public UIImage ButtonCompleteAdImage;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ButtonFree")]
        public GameObject ButtonFree;
        [Hotfix.Engine.UI.Attributes.GameObject("ImageContext/TopPart/ImageBG/Tip/ImageCountdown")]
        public GameObject ImageCountdown;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            // SetData must run before Refresh so the view is built from the current order; the
            // list callbacks are attached after that first refresh, and the material slots are
            // filled last.
            await base.OnOpen(context);
            SetData(context);
            await Refresh();
            RewardContent.SetItemEnabledAction(OnRewardItemEnabled);
            OrderContent.SetItemEnabledAction(OnOrderItemEnabled);
            await UpdateMaterial();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }
        
        /// <summary>
        /// Walks every slot: with 2 materials, slots 0 and 1 are refreshed and slot 2 is hidden.
        /// Both the static and the animated copy get the same data.
        /// </summary>
        private async UniTask UpdateMaterial()
        {
            for (int i = 0; i < MaterialItems.Count; i++)
            {
                var state = i < _orderMaterials.Count;
                MaterialGameItems[i].gameObject.SetActive(state);
                MaterialGameAnimationItems[i].gameObject.SetActive(state);
                if (state)
                {
                    await MaterialItems[i].Refresh(_orderMaterials[i]);
                    await MaterialAnimationItems[i].Refresh(_orderMaterials[i]);
                    var orderState = _orderModule.GetOrderState(_orderId);
                    // Icons turn gray once the order has left NoStart, that is, while it is being
                    // made or is complete.
                    MaterialItems[i].SetIconGray(orderState != OrderState.NoStart);
                    MaterialAnimationItems[i].SetIconGray(orderState != OrderState.NoStart);
                }

            }
        }

        /// <summary>
        /// Builds the top part from fields set by SetData; when a sprite path comes back empty, the
        /// previous sprite stays.
        /// </summary>
        private async UniTask UpdateView()
        {
            // 是否存在订单中的
            var isExitCount = _orderId >= 0 && _orderDetails != null;
            ImageContext.gameObject.SetActive(isExitCount);
            ImageNone.gameObject.SetActive(!isExitCount);
            if (!isExitCount)
            {
                return;
            }
            string dir = string.Format(DirPath, _activityModule.HasValidActivity(ActivityType.Order)
                ? "OrderLabel2.png"
                : "OrderLabel.png");
            ImageBg.sprite = await LoadAssetAsync<Sprite>(dir);
            var goodsResourcesPath = GoodsUtils.GetGoodsResourcesPath(_orderDetails.Recipe);
            if (!string.IsNullOrEmpty(goodsResourcesPath))
            {
                TargetGoods.sprite = await LoadAssetAsync<Sprite>(goodsResourcesPath);
            }

            // Reward list size follows the reward ids, and a forced rebuild re-runs
            // OnRewardItemEnabled on the new data.
            RewardContent.ItemCount = _completeRewardItems.Count;
            RewardContent.ForceRebuildItems();

            var characterHeadPath = GetCharacterHeadPath(_orderDetails.ItemIndex);
            if (!string.IsNullOrEmpty(characterHeadPath))
            {
                ImageHead.sprite = await LoadAssetAsync<Sprite>(characterHeadPath);
            }
            
            // A player who bought no-ads sees the NoAds image on the ad-complete button.
            if (_playerModule.HasBuyNoAds(out _))
            {
                ButtonCompleteAdImage.sprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
            }

            StartTimer();
        }
        
        /// <summary>
        /// Cancels any running timer first so repeated refreshes never stack tickers, then draws
        /// buttons and time once right away.
        /// </summary>
        private void StartTimer()
        {
            _timer?.Cancel();
            _timer = null;
            UpdateButtonState();
            UpdateTimer();
            // Ticks every second only while the order still had time left when SetData ran; a
            // finished or unstarted order gets a single update.
            if (_coolDownTime > 0)
            {
                _timer = AttachTimer(1, UpdateTimer, null, true, false);
            }

            if (_orderDetails != null)
            {
                // TextOldTime shows the configured interval when the cooking attribute has a
                // positive AttributeUp and that interval is at least 100.
                var second = _orderDetails.GetIntervalByConfig();
                var attribute = _heroModule.GetAttributeCount(NpcAttributeType.Cooking);
                var isUp = second >= 100 && attribute is {AttributeUp: > 0};
                TextOldTime.gameObject.SetActive(isUp);
                if (isUp)
                {
                    TextOldTime.text = TimeFormatUtils.TimeStampFormat(second);
                }
            }
        }
        
        /// <summary>
        /// Maps OrderState to buttons: Make for NoStart, Speed and the countdown for Making, and
        /// the complete buttons for Complete.
        /// </summary>
        private void UpdateButtonState()
        {
            var state = _orderModule.GetOrderState(_orderId);
            int id = FunctionUtils.GetIntValue(2025);
            // At or below the level limit read from FunctionUtils, the page shows both
            // ButtonComplete1 and the ad button; above it, only ButtonComplete.
            if (_sceneModule.CurrentLevel <= id)
            {
                ButtonComplete1.SetActive(state == OrderState.Complete);
                ButtonCompleteAd.SetActive(state == OrderState.Complete);
                ButtonComplete.SetActive(false);
            }
            else
            {
                ButtonComplete.SetActive(state == OrderState.Complete);
                ButtonComplete1.SetActive(false);
                ButtonCompleteAd.SetActive(false);
            }

            ButtonMake.SetActive(state == OrderState.NoStart);
            ButtonSpeed.SetActive(state == OrderState.Making);
            ImageCountdown.SetActive(state == OrderState.Making);
            if(_orderDetails == null)
                return;
            var nowStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Seconds left = BeginTime + Interval − server time; if _freeTimes were 300, 120
            // seconds left shows ButtonFree while 400 does not.
            var calTime = _orderDetails.BeginTime + _orderDetails.Interval - nowStamp;
            ButtonFree.gameObject.SetActive( calTime > 0 && calTime <= _freeTimes && state != OrderState.Complete);
            ImageComplete.gameObject.SetActive(state == OrderState.Complete);
            // The order list is rebuilt on every call, including each timer tick inside the free
            // window.
            OrderContent.ItemCount = _allOrderDetails.Count;
            OrderContent.ForceRebuildItems();
        }

        private void UpdateTimer()
        {
            if (_orderDetails == null)
                return;
            var nowStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Same remaining-time formula as UpdateButtonState, recomputed on each tick from the
            // server clock.
            var calTime = _orderDetails.BeginTime + _orderDetails.Interval - nowStamp;
            // A negative remainder stops the ticking and redraws the buttons once; a remainder of
            // exactly 0 still takes the normal path below.
            if (calTime < 0)
            {
                _timer?.Cancel();
                _timer = null;
                UpdateButtonState();
                return;
            }

            // Inside the free window the buttons are redrawn on each tick, so ButtonFree appears
            // without waiting for a state change.
            if (calTime <= _freeTimes)
                UpdateButtonState();
            TextTime.text = TimeFormatUtils.TimeStampFormat(calTime);
            // The speed-up price comes from the seconds left and is multiplied by DiamondToCoinNum
            // while the CurrencyConverter activity is valid.
            var pay = GoodsUtils.ExchangeTimeToDiamond(calTime);
            var isDiamond = _activityModule.HasValidActivity(ActivityType.CurrencyConverter);
            TextPay.text = (pay *(isDiamond? ActivityModule.DiamondToCoinNum : 1)).ToString();
            // Returns while the icon already matches the current currency state; otherwise it
            // flips the flag and loads resource icon 2 when the converter is active, or icon 1
            // when it is not.
            if (isDiamond && !_isDiamond || !isDiamond && _isDiamond)
                return;
            _isDiamond = !isDiamond;
            ImageIcon.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[(ResourceType)(isDiamond? 2 : 1)]));
        }
        
        private void SetData(object context = null)
        {
            _isFlying = false;
            // A negative id returns early and leaves the other fields as they were; UpdateView
            // still hides the content because of the id check.
            _orderId = _orderModule.GetCurrentCreateOrder();
            if (_orderId < 0)
                return;
            // Records the shown order as the selection, which the button handlers read back
            // through GetCurrentSelectOrder.
            _orderModule.SetCurrentSelectOrder(_orderId);
            _orderDetails = _orderModule.GetOrderById(_orderId);
            _orderMaterials = _orderModule.ParseOrderMaterial(_orderId);
            _completeRewardItems = _orderModule.GetRecipeRewardItemsByOrderId(_orderId);
            var nowStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Same remaining-time formula as the timer, captured once so StartTimer can decide
            // whether to tick.
            _coolDownTime = _orderDetails.BeginTime + _orderDetails.Interval - nowStamp;
            _allOrderDetails = _orderModule.GetAllPlaceOrderIds();
        }

        private async UniTaskVoid OnRewardItemEnabled(FoodRewardItem foodRewardItem, int index)
        {
            // Opens the reward item with the id at the same index in _completeRewardItems.
            await foodRewardItem.Open(_completeRewardItems[index]);
            await foodRewardItem.Refresh();
        }
        
        /// <summary>
        /// Finds the Goods entity for the given id, reads its int property 201 as an NpcId, and
        /// joins the NPC record's Animation with the head directory. It returns an empty string for
        /// a missing entity, and also for a missing config, after logging an error.
        /// </summary>
        private string GetCharacterHeadPath(ulong entityId)
        {
            var baseEntity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, entityId);
            if (baseEntity == null)
                return "";
            var configReader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
            var npcId = baseEntity.GetIntProperty(201);
            if(!configReader.TryGetRecord<NpcConf_Npc_Record>("NpcId", npcId, out var record))
            {
                vFrame.Core.Loggers.Logger.Error(LogTagDef.Config, "NPC Config Error,Not NPC Config,NpcId:{0}", npcId);
                return "";
            }
            return PathUtils.Combine(_headIconDir, record.Animation);
        }
        
        private async UniTaskVoid OnOrderItemEnabled(OrderItem orderItem, int index)
        {
            // Each order entry gets the id at its index and reports clicks back to ClickCallBack.
            await orderItem.Open(_allOrderDetails[index]);
            orderItem.SetOrderItemsClickCallBack(ClickCallBack);
            await orderItem.Refresh();
        }

        private async UniTaskVoid ClickCallBack(int orderId)
        {
            // Stops a running make animation before switching, so the newly chosen order starts
            // from the initial pose.
            DoResetMakeAnimation();
            _orderModule.SetCurrentSelectOrder(orderId);
            SetData();
            await Refresh();
            await UpdateMaterial();
        }

        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonMake")]
        public async UniTaskVoid OnBtnMakeClick()
        {
            // Ignored while a make sequence is running.
            if (_isFlying)
                return;
            var orderId = _orderModule.GetCurrentSelectOrder();
            // When some materials are not yet held, it opens the tips panel instead of cooking; a
            // purchase there calls MaterialBuyCallBack, which runs DoMaking.
            if (_orderModule.GetNotFullGoods(orderId) > 0)
            {
                var orderTipsPanel =
                    await View.CreateTopView<OrderTipsPanel>(GetDestroyCancellationToken(), _orderId);
                orderTipsPanel.SetBuyMaterialAction(MaterialBuyCallBack);
            }
            else
            {
                await DoMaking();
            }
        }

        public async UniTask DoMaking()
        {
            // Flags the sequence, starts cooking, and plays the animation matching the number of
            // material slots in use.
            _isFlying = true;
            var orderId = _orderModule.GetCurrentSelectOrder();
            _orderModule.Cooking(orderId);
            DoMakeAnimation(_orderMaterials.Count);
            // Waits one second for the animation, tied to the page's destroy token so the wait is
            // cancelled if the page is destroyed.
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());
            // If another order was clicked during the wait, ClickCallBack has already reset the
            // animation and cleared _isFlying, so the reload is left to that order.
            if (orderId != _orderId)
                return;
            DoResetMakeAnimation();
            SetData();
            await Refresh();
            await UpdateMaterial();
            // Shows the animated material layer again after the reset and reload.
            MaterialContent.transform.gameObject.SetActive(true);
            _isFlying = false;
        }

        public async UniTask MaterialBuyCallBack()
        {
            await DoMaking();
        }
        
        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonSpeed")]
        public async UniTaskVoid OnBtnSpeedClick()
        {
            var orderId = _orderModule.GetCurrentSelectOrder();
            if (orderId < 0)
                return;
            // When the speed-up fails, it opens the shop at page 0 while the converter activity is
            // valid; otherwise it shows a not-enough-diamond notice.
            if (!_orderModule.CookingSpeed(orderId))
            {
                if (_activityModule.HasValidActivity(ActivityType.CurrencyConverter))
                {
                    var panel = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                    panel.ChangePage(0);
                }
                else
                {
                    Singleton<HotfixApp>.Instance().GetUIManager()
                        .AddTextNotificationId("ID_TIPS_NOT_DIAMOND");
                }
                return;
            }
            // Materials are not reloaded here, only order data and view.
            SetData();
            await Refresh();
        }
        
        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonFree")]
        public async UniTaskVoid OnBtnFreeClick()
        {
            var orderId = _orderModule.GetCurrentSelectOrder();
            // Reloads only when an order is selected and the free speed-up succeeds.
            if (orderId >= 0 && _orderModule.CookingFreeSpeed(orderId))
            {
                SetData();
                await Refresh();
            }
        }
        
        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonComplete")]
        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonComplete1")]
        public async UniTaskVoid OnBtnCompleteClick()
        {
            await OrderComplete();
        }
        
        [ComponentEvent("ImageContext/TopPart/ImageBG/Tip/ButtonCompleteAd")]
        public async UniTaskVoid OnBtnCompleteAdClick()
        {
            await OrderComplete(true);
        }

        public async UniTask OrderComplete(bool isAd = false)
        {
            var orderId = _orderModule.GetCurrentSelectOrder();
            if (orderId < 0)
                return;
            var orderDetail = _orderModule.GetOrderById(orderId);
            if (orderDetail == null)
                return;
            // Orders without a positive recipe cannot be completed.
            if (orderDetail.Recipe <= 0)
                return;
            var recipeConfig = GoodsUtils.GetGoodsConfig(orderDetail.Recipe);
            // The ad path drops the reward twice, so free space for two drops is checked before
            // any ad is shown.
            var dropTimes = isAd ? 2 : 1;
            // With no room, it shows ID_NO_SPACE and returns before any ad plays.
            if (!_goodsModule.FindEmptySpace(recipeConfig.Size, dropTimes, out var emptyPos))
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                return;
            }
            if ( isAd)
            {
                _playerModule.AdType = AdvertisingType.OrderAd;
                var result = await Singleton<HotfixApp>.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
                // An ad result of 0 means success; 2 shows the no-ad notice, and any other value
                // shows the failure notice, with nothing completed in either case.
                if (result != 0)
                {
                    if(result == 2)
                        Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                    else
                        Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                    return;
                }
            }
            // Runs on both the ad and the plain path once the checks pass.
            Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<PlayerModule>().AddPlayAdCount();
            // A successful completion dispatches ClosePanel; the buttons are redrawn in either
            // case.
            if (_orderModule.CookingComplete(orderId, false, dropTimes: dropTimes))
            {
                vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ClosePanel);
            }

            UpdateButtonState();
        }
        
        [Event(EventIdDef.PlaceOrderSuccess)]
        public async UniTaskVoid PlaceOrderSuccess(IEvent e)
        {
            // A new order was placed, so order data, view and materials are all reloaded.
            SetData();
            await Refresh();
            await UpdateMaterial();
        }
        
        [Event(EventIdDef.OrderStateChanged)]
        public async UniTaskVoid OrderStateChanged(IEvent e)
        {
            // Ignores events whose context is not OrderDetails or that refer to a different order
            // than the one shown.
            if (e.GetContext() is not OrderDetails orderState)
            {
                return;
            }
            if(orderState.Id != _orderId)
                return;
            SetData();
            await OnRefresh();
        }
        
        private void DoMakeAnimation(int count)
        {
            // The animation name comes from the material count, so it has to be one of the
            // "DingDanGouMai{n}" clips on MaterialContent.
            var animationName = string.Format(_animationName, count);
            MaterialContent.transform.gameObject.SetActive(true);
            AnimationUtils.ResetThenPlayByName(MaterialContent, animationName);
            AnimationUtils.ResetAndPlay(Effect.transform);
        }

        private void DoResetMakeAnimation()
        {
            // Resets both animated parts: the material layer and the TargetGoods effect.
            AnimationUtils.Reset(MaterialContent);
            // 确保最上层的动画正确重置到初始状态
            AnimationUtils.Reset(Effect.transform);
        }

        protected override bool OnClose()
        {
            base.OnClose();
            // Clears the selection so that later calls to GetCurrentSelectOrder see no order.
            _orderModule.SetCurrentSelectOrder(-1);
            _orderDetails = null;
            _orderMaterials.Clear();
            _orderMaterials = null;
            _allOrderDetails.Clear();
            _allOrderDetails = null;
            // Stops the timer so UpdateTimer no longer runs against the cleared fields.
            _timer?.Cancel();
            _timer = null;
            return true;
        }
    }
}
