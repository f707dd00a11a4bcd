/*
 * Shows the materials an order still lacks and lets the player get them by paying for them or by
 * watching a rewarded ad. On open, the order module supplies the lacking materials and the
 * material module prices them in diamonds. The view shows that price in diamonds, or converted to
 * gold while a currency converter activity is valid. A successful purchase or ad reward plays the
 * close animation, recycles the panel and then awaits the callback given to SetBuyMaterialAction.
 * Separate flags for buy, ad and close clicks ignore repeat taps while an await is pending.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Utils;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.RechargeShop;
using Hotfix.Game.UI.Shop;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Order
{
    [Asset(Path = "Assets/Bundles/UI/UIView/Order/Prefabs/OrderTipsPanel.prefab")]
    [UIView(viewLayer = "Window", useShieldLayer = false)]
    public class OrderTipsPanel:UIPanel
    {
        private int _orderId;               //当前订单ID
        private int _diamond;               //总消耗钻石数
        /// <summary>
        /// Static, so it is read once for the type. The ad button is shown only when the total
        /// diamond cost does not exceed this value.
        /// </summary>
        private static readonly int AdAddMatrial = FunctionUtils.GetIntValue(80); //广告增送材料数
        private List<OrderMaterial> _orderMaterials = new List<OrderMaterial>(); //订单材料列表

        private readonly OrderModule _orderModule = GetModule<OrderModule>();
        private readonly MaterialModule _materialModule = GetModule<MaterialModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        
        /// <summary>
        /// Awaited after the panel's close animation and recycle, once materials have been bought
        /// or granted by an ad.
        /// </summary>
        private Func<UniTask> _action;      //点击事件回调函数

        private bool _isClickClose;          //是否点击关闭
        
        [SubView(Path = "SafeArea/ImageBG/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<ItemIcon> MaterialContent;
        
        [Component(Path = "SafeArea/ImageBG/PanelButtons/ButtonBuy/Image")]
        public UIImage ImageIcon;
        
        [Component(Path = "SafeArea/ImageBG/PanelButtons/ButtonBuy/TextNumber")]
        public UIText TextNumber;

        [Component(Path = "SafeArea/ImageBG/PanelButtons")]
        public RectTransform PanelButtons;

        [GameObject(Path = "SafeArea/ImageBG/PanelButtons/ButtonAdvance")]
        public GameObject ButtonAdvance;
        
        private bool _isClick;             //是否点击Buy按钮
        private bool _isClickAd;           //是否点击Ad按钮

        /// <summary>
        /// The context must be a boxed int order id, because the unboxing cast throws for anything
        /// else.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _orderId = (int) context;
            
            // A negative id makes OnOpen report failure before any data is loaded.
            if (_orderId < 0)
            {
                return false;
            }
            
            // SetData must come before Refresh, because UpdateView reads both the material list
            // and the diamond total.
            SetData();
            
            MaterialContent.SetItemEnabledAction(OnItemEnabled);
            
            await Refresh();
            return true;
        }

        /// <summary>
        /// Called only from OnOpen, so the list and its price stay fixed while the panel is open,
        /// even if inventory changes.
        /// </summary>
        private void SetData()
        {
            _orderMaterials = _orderModule.GetLackingMaterial(_orderId);
            _diamond = _materialModule.CalcTotalDiamond(_orderMaterials);
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);

            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var canShow = AdvertisingUtils.CanShowAdvertising(AdvertisingType.MaterialAd, _playerModule.UID);
            // Example: if the threshold were 50, a cost of 40 shows the ad button and a cost of 60
            // hides it, even when an ad is available.
            ButtonAdvance.SetActive(canShow && !(_diamond > AdAddMatrial));
            // Rebuilds the button row at once so the remaining buttons re-arrange after the ad
            // button is toggled.
            LayoutRebuilder.ForceRebuildLayoutImmediate(PanelButtons);
            
            //是否开启活动
            var hasCoinConverter = _activityModule.HasValidActivity(ActivityType.CurrencyConverter);
                
            MaterialContent.ItemCount = _orderMaterials.Count;
            MaterialContent.ForceRebuildItems();
            
            // While the converter activity is valid, the price is converted to gold. For example,
            // 30 diamonds at a rate of 10 shows 300. Otherwise the multiplier is 1 and the diamond
            // total is shown.
            TextNumber.text = ((hasCoinConverter?ActivityModule.DiamondToCoinNum:1) * _diamond).ToString();
            // The icon follows the same activity check as the number, so the price and the
            // currency shown always match.
            ImageIcon.sprite = this.LoadAsset<UnityEngine.Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[hasCoinConverter?ResourceType.Gold:ResourceType.Diamond]));
        }
        
        
        /// <summary>
        /// Fills the cell at the given index: it opens the icon, shows the goods for that material
        /// and sets the lacking count as its quantity.
        /// </summary>
        private async UniTaskVoid OnItemEnabled(ItemIcon itemIcon, int index)
        {
            await itemIcon.Open();

            var itemIconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _orderMaterials[index].GoodsId);
            await itemIcon.Refresh(itemIconContext);
                        
            itemIcon.SetQuantity(_orderMaterials[index].GoodsNumber);
        }
        
        [ComponentEvent(Path = "SafeArea/ImageBG/ImageCloseBg/ButtonClose", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Ignores a close while a purchase is running, after a close has started, or once the
            // game object is gone.
            if (_isClick||_isClickClose||GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            await ClosePanel();
        }

        public void SetBuyMaterialAction(Func<UniTask> action)
        {
            _action = action;
        }

        [ComponentEvent(Path = "SafeArea/ImageBG/PanelButtons/ButtonBuy", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnBuyClick()
        {
            if (_isClick||_isClickClose||GameObject == null)
            {
                return;
            }
            // Set before any await so repeat taps are dropped. It is cleared at the end of every
            // branch.
            _isClick = true;
            //是否开启活动
            var hasCoinConverter = _activityModule.HasValidActivity(ActivityType.CurrencyConverter);
            //1.金币购买材料
            if (hasCoinConverter && _playerModule.Gold < _diamond * ActivityModule.DiamondToCoinNum)
            {
                // With the converter active and too little gold, nothing is bought and the shop
                // opens on its gold store page instead.
                var shopPanel = await View.CreateTopView<ShopPanel>(GetDestroyCancellationToken());
                shopPanel.ChangePage(ShopPanel.ShopPageIndex.GoldStore);
            }
            //2.钻石购买材料
            else if(!hasCoinConverter && _playerModule.Diamond < _diamond)
            {
                var gameConfigReader = Singleton<GameApp>.Instance().GetConfigReader();

                // A function value of 1 opens the recharge shop when diamonds run short. Any other
                // value only shows a text notification.
                if (FunctionUtils.GetIntValue(2003) == 1)
                {
                    await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                }
            }
            else if (_materialModule.BuyMaterial(_orderMaterials))
            {
                // Without a callback, a successful purchase leaves the panel open. With one, the
                // panel closes before the callback runs.
                if (_action != null)
                {
                    await ClosePanel();
                    await _action();
                }
            }

            // Reached on every branch, including after the panel has closed and the callback has
            // finished.
            _isClick = false;
        }

        [ComponentEvent(Path = "SafeArea/ImageBG/PanelButtons/ButtonAdvance", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnAdClick()
        {
            // Uses its own flag, so an ad can start while a purchase is pending, but a close in
            // progress blocks it.
            if (_isClickAd || _isClickClose || GameObject == null)
            {
                return;
            }
            _isClickAd = true;

            // Records the ad kind on the player module before the ad is shown.
            _playerModule.AdType = AdvertisingType.MaterialAd;
            var result = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            // A result of 0 counts as success. On any other result the flag is cleared so the
            // player can try again: 2 shows the no-ad message and other values show a failure
            // message.
            if (result != 0)
            {
                _isClickAd = false;
                if (result == 2)
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                }
                else
                {
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                }
                return;
            }
            
            //添加材料
            if (_materialModule.AddMaterials(_orderMaterials) == false)
            {
                // If the grant fails, the button is re-enabled and the ad is neither counted nor
                // marked finished.
                _isClickAd = false;
                return;
            }
            // The play count and the finish record are updated only after the materials have been
            // added.
            _playerModule.AddPlayAdCount();
            AdvertisingUtils.PlayRewardAdFinish(AdvertisingType.MaterialAd, _playerModule.UID);
            
            // On success _isClickAd stays set, because the panel is recycled next.
            await ClosePanel();
            await _action();
        }

        /// <summary>
        /// Shared by the close, buy and ad paths. The animation finishes before the panel is
        /// recycled, and both are tied to the panel's destroy token.
        /// </summary>
        private async UniTask ClosePanel()
        {
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
