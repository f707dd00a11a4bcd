/*
 * Shows a shop purchase confirmation popup for either a ShopItemObj or a ManualShopItemObj.
 * InitInfo chooses a coin or diamond layout by cost type. Coin items are shown through a
 * diamond-to-coin conversion from ShopModule, and the figures are stored on the pending item. A
 * click on purchase checks whether the player can afford the diamond price, then dispatches either
 * a purchase event or a request to open the recharge panel.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Shop;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using vFrame.UI;
using Hotfix.Common.Constant;
using UnityEngine;
using Game.Constant;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Shop
{
    [Asset("Assets/Bundles/UI/UICommon/Shop/Prefabs/ShopConfirmWindow.prefab")]
    public class ConfirmWindow : UIItem
    {
        private readonly ShopModule _shopModule = GetModule<ShopModule>();

        [Component("SafeArea/ImageBG/Item/GetNum")]
        public UIText GetNum;

        [Component("SafeArea/ImageBG/Item/ItemName")]
        public UIText ItemName;

        [Component("SafeArea/ImageBG/Item/Image")]
        public UIImage ItemImage;

        [Component("SafeArea/ImageBG/PurchaseButton/Content/CostNum")]
        public UIText CostNum;

        [GameObject("SafeArea/ImageBG/PurchaseButton")]
        public GameObject PurchaseButton;

        [Component("/")]
        public Animation Ani;

        /// <summary>
        /// Holds the item awaiting purchase as either a ShopItemObj or a ManualShopItemObj, and
        /// OnPurchaseButtonClick tells the two apart by type test.
        /// </summary>
        private object _itemObj = null;
        private Vector3 _iconPosition;

        /// <summary>
        /// Cost types other than Coin and Diamond leave the labels and _itemObj as they were before
        /// the call.
        /// </summary>
        public void InitInfo(ShopItemObj info, Vector3 iconPosition)
        {
            _iconPosition = iconPosition;
            if (info.CostType == ShopItemCostType.Coin)
            {
                CoinInit(info);
            }
            else if (info.CostType == ShopItemCostType.Diamond)
            {
                DiamondInit(info);
            }
        }

        private void CoinInit(ShopItemObj info)
        {
            ItemImage.sprite = this.LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Shop/Textures/", "ShopGold1-3.png"));
            ItemName.SetLocalizeId("ID_SHOPITEM_SOMECOIN");
            // The item's CostNum goes through the shop's conversion to give the diamond cost shown
            // on the button, and that cost times DtoCNum gives the coin count shown next to the
            // item.
            var cost = _shopModule.TransDiamondToCoin(info.CostNum);
            CostNum.text = cost.ToString();
            var num = cost * _shopModule.DtoCNum;
            GetNum.text = "x" + num.ToString();
            // A new ShopItemObj built from info carries the converted figures; Gap is the coin
            // amount received minus the item's original CostNum, for example 500 coins against a
            // CostNum of 300 gives 200.
            _itemObj = new ShopItemObj(info)
            {
                CostNum = cost,
                GetNumOnce = num,
                IsExchange = true,
                Gap = num - info.CostNum,
            };
        }

        /// <summary>
        /// Unlike the ShopItemObj overload, this one writes the converted diamond price into the
        /// passed object itself and keeps that same object as the pending item.
        /// </summary>
        public void CoinInit(ManualShopItemObj info)
        {
            ItemImage.sprite = this.LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UICommon/Shop/Textures/", "ShopGold1-3.png"));
            ItemName.SetLocalizeId("ID_SHOPITEM_SOMECOIN");
            var cost = _shopModule.TransDiamondToCoin(info.Price);
            CostNum.text = cost.ToString();
            var num = cost * _shopModule.DtoCNum;
            GetNum.text = "x" + num.ToString();
            info.DiamondPrice = cost;
            _itemObj = info;
        }

        private void DiamondInit(ShopItemObj info)
        {
            ItemImage.sprite = this.LoadAsset<Sprite>(info.Path);
            ItemName.text = LocalizationUtils.GetLocalizedText(info.ItemName);
            GetNum.text = "x" + info.GetNumOnce.ToString();
            CostNum.text = info.CostNum.ToString();
            _itemObj = info;
        }

        #region ButtonEvents

        [ComponentEvent("SafeArea/ImageBG/PurchaseButton", ViewEventType.ButtonClick,
            soundId: SoundIdDef.UIClick)]
        public void OnPurchaseButtonClick()
        {
            // When no InitInfo or CoinInit call has set an item, _itemObj is null and the click
            // does nothing.
            if (_itemObj is ShopItemObj)
            {
                Purchase(_itemObj as ShopItemObj);
            }
            else if (_itemObj is ManualShopItemObj)
            {
                Purchase(_itemObj as ManualShopItemObj);
            }
        }

        /// <summary>
        /// Affordability is always checked against diamonds, even for coin items, because CoinInit
        /// has already stored the converted diamond cost in CostNum.
        /// </summary>
        private void Purchase(ShopItemObj itemObj)
        {
            if (_shopModule.CouldBuy(ResourceType.Diamond, itemObj.CostNum))
            {
                var context = new ShopItemContext(itemObj, _iconPosition);
                Singleton<GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.ShopItemPurchase, context);
            }
            else
            {
                // When the player cannot afford the item, no purchase event is sent and only the
                // recharge panel request goes out.
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowRechargePanel, null);
            }
        }

        private void Purchase(ManualShopItemObj itemObj)
        {
            if (_shopModule.CouldBuy(ResourceType.Diamond, itemObj.DiamondPrice))
            {
                // The dispatched tuple pairs the item with the flag true, and the handler for
                // ManualPurchase receives it as the event context.
                Singleton<GameApp>.Instance().GetEventDispatcher()
                    .DispatchEvent(EventIdDef.ManualPurchase, new Tuple<ManualShopItemObj, bool>(itemObj,true));
            }
            else
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowRechargePanel, null);
            }
        }

        /// <summary>
        /// The window is hidden only after the TongYongXiaoShi animation finishes, and the wait is
        /// cancelled if the window is destroyed.
        /// </summary>
        public async UniTaskVoid HideSelf()
        {
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            SetVisible(false);
        }

        private void CloseSelf()
        {
            // CloseSpecialTipPanel is dispatched before the hide animation starts, so listeners
            // hear of the close right away.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseSpecialTipPanel);
            HideSelf().Forget();
        }


        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick,
            soundId: SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf();
        }

        /// <summary>
        /// A root click handler with no sound and an empty body.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.None)]
        public void ClickInner1()
        {
        }

        #endregion
    }
}
