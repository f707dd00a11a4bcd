/*
 * Shows one shop entry from the ShopItemObj passed as the open context and turns its buttons into
 * game events. SetInfo first restores a default layout, then applies the commodity type, the cost,
 * and the lock state in that order, so later steps can hide or overwrite what earlier ones set. A
 * ShopItemStateChange event that lists this item's ShopId runs SetInfo again. Button handlers send
 * a ShopItemContext holding the item and the icon's world position. The guide element is keyed by
 * "ShopItemButton_" plus the ShopId, and it is unregistered when the item closes.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Shop;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.Shop
{
    public class ShopItem : UIItem
    {
        private const string TextureDir = "Assets/Bundles/UI/UICommon/Textures/";

        /// <summary>
        /// Fetched once when the item is constructed. Purchase and CostSet use it to map cost types
        /// to resource types and to check affordability.
        /// </summary>
        private readonly ShopModule _shopModule = GetModule<ShopModule>();
        
        /// <summary>
        /// The local position of the item image: coin-page entries use the first value and every
        /// other page uses the second.
        /// </summary>
        private static readonly Vector2 CoinItemPos = new Vector2(-5f, 50);
        private static readonly Vector2 OtherItemPos = new Vector2(0f, 76);
        
        [Component("ItemImage")] public UIImage ItemImage;
        [Component("PurchaseButton/Content/CostItem")] public UIImage CostItemImage;
        [Component("NormalContent/GetNum")] public UIText GetNum;
        [Component("PurchaseButton/Content/CostNum")] public UIText CostNum;
        [Component("NormalContent/LeftNum/Text")] public UIText LeftNum;
        [Component("ItemName")] public UIText ItemName;
        [GameObject("ReceiveButton")] public GameObject ReceiveButton;
        [GameObject("OverContent")] public GameObject OverContent;
        [GameObject("NormalContent")] public GameObject NormalContent;
        [GameObject("CoinContent")] public GameObject CoinContent;
        [Component("CoinContent/CoinNum/Text")] public UIText CoinNum;
        [GameObject("OverContent/OverButton/OverText")] public GameObject OverText;
        [GameObject("OverContent/OverButton/LockText")] public GameObject LockText;
        [Component("LockInfo")] public UIText LockInfo;
        [Component("ImagePower")] public UIImage ImagePower;
        [GameObject("BadgeBG")] public GameObject OtherEffectObj;
        /// <summary>
        /// Paired by index with GoodEffectGlowObjs; ResetEffect expects both lists to have the same
        /// count.
        /// </summary>
        [GameObject("EFF_Good${range}", 1, 3)] public List<GameObject> GoodEffectObjs;
        [GameObject("EFF_GoodGlow${range}", 1, 3)] public List<GameObject> GoodEffectGlowObjs;
        
        private ShopItemObj _shopItemObj;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Every other method reads this object, so it must be set before SetInfo or any
            // handler runs.
            _shopItemObj = context as ShopItemObj;
            SetInfo();
            return base.OnOpen(context);
        }

        private void SetInfo()
        {
            // SetInfo can run again on a state change, so every toggled object goes back to its
            // default first; otherwise a lock or coin layout from an earlier pass would remain.
            ResetAll();
            ItemImage.transform.localPosition = _shopItemObj.ShopPageType == ShopType.Coin ? CoinItemPos : OtherItemPos;
            // A blank path leaves the current sprite in place rather than clearing it.
            if (!string.IsNullOrWhiteSpace(_shopItemObj.Path))
            {
                ItemImage.sprite = LoadAsset<Sprite>(_shopItemObj.Path);
            }

            ItemName.text = string.IsNullOrEmpty(_shopItemObj.ItemName)
                ? ""
                : LocalizationUtils.GetLocalizedText(_shopItemObj.ItemName);
            
            switch (_shopItemObj.CommodityType)
            {
                case ShopItemType.Resources:
                    CoinSet();
                    break;
                case ShopItemType.FreeGift:
                    FreeGiftSet();
                    break;
            }
            
            // Runs for every commodity type after the type-specific setup. Its GetNum and LeftNum
            // text therefore replaces what FreeGiftSet wrote, and it sets CostNum again after
            // CoinSet.
            CostSet(_shopItemObj.CostType);

            // The lock layers run last so their overlay and hidden name win over the content
            // chosen above; any other state keeps the unlocked layout.
            switch (_shopItemObj.StateType)
            {
                case ShopItemStateType.NumLocked:
                    NumLockedSet();
                    break;
                case ShopItemStateType.AreaLocked:
                    AreaLockedSet();
                    break;
            }
        }

        /// <summary>
        /// On the coin page, only the effect and glow at the given index are shown and the badge is
        /// hidden. For example, index 1 turns on just the second pair. An index outside the list
        /// range leaves all effects off, and other pages show only the badge.
        /// </summary>
        public void ResetEffect(int index)
        {
            var isCoinPage = _shopItemObj.ShopPageType == ShopType.Coin;
            OtherEffectObj.SetActive(!isCoinPage);
            for (var i = 0; i < GoodEffectObjs.Count; i++)
            {
                GoodEffectObjs[i].SetActive(isCoinPage && i == index);
                GoodEffectGlowObjs[i].SetActive(isCoinPage && i == index);
            }
        }
        
        private void ResetAll()
        {
            OverContent.SetActive(false);
            CoinContent.SetActive(false);
            NormalContent.SetActive(true);
            ReceiveButton.SetActive(false);
            
            LockText.SetActive(false);
            OverText.SetActive(false);
            LockInfo.gameObject.SetActive(false);
            ItemName.gameObject.SetActive(true);
        }

        /// <summary>
        /// Swaps the normal quantity block for the coin block, which shows the amount granted per
        /// purchase.
        /// </summary>
        private void CoinSet()
        {
            NormalContent.SetActive(false);
            CoinContent.SetActive(true);
            CoinNum.text = _shopItemObj.GetNumOnce.ToString();
            CostNum.text = _shopItemObj.CostNum.ToString();
        }
        
        private void FreeGiftSet()
        {
            GetNum.text = _shopItemObj.GetNumOnce.ToString();
            LeftNum.text = _shopItemObj.LeftNum.ToString();
            ReceiveButton.SetActive(true);
        }

        private void CostSet(ShopItemCostType costType)
        {
            var type = _shopModule.GetResourceTypeByShopCostType(costType);
            GetNum.text = "x" + _shopItemObj.GetNumOnce.ToString();
            // LeftNum shows the remaining count through a localized format rather than as a bare
            // number.
            LeftNum.SetLocalizeId("ID_SHOPITEM_LEFTNUM", _shopItemObj.LeftNum);
            // The cost icon file name comes from ResourceDef.ResourceIcons, indexed by the
            // resource type mapped from the cost type.
            CostItemImage.sprite = LoadAsset<Sprite>(PathUtils.Combine(TextureDir, ResourceDef.ResourceIcons[type]));
            CostNum.text = _shopItemObj.CostNum.ToString();
        }

        private void NumLockedSet()
        {
            OverContent.SetActive(true);
            OverText.SetActive(true);
        }
        
        private void AreaLockedSet()
        {
            OverContent.SetActive(true);
            LockText.SetActive(true);
            // Only the last two digits of LimitArea reach the localized text; for example, 1203
            // passes 3.
            LockInfo.text = string.IsNullOrWhiteSpace(_shopItemObj.LockDescId)
                ? ""
                : LocalizationUtils.GetLocalizedText(_shopItemObj.LockDescId, _shopItemObj.LimitArea % 100);
            LockInfo.gameObject.SetActive(true);
            // The lock description takes the place of the item name.
            ItemName.gameObject.SetActive(false);
        }

        public void RegisterGuideItems()
        {
            // The guide highlights the receive button under this key; UnRegisterGuideItems must
            // use the same key.
            GetModule<GuideModule>().RegisterElement("ShopItemButton_" + _shopItemObj.ShopId, ReceiveButton.transform);
        }
        
        public void UnRegisterGuideItems()
        {
            GetModule<GuideModule>().UnRegisterElement("ShopItemButton_" + _shopItemObj.ShopId);
        }

        /// <summary>
        /// Energy becomes an icon tier: 20 or more gives 3, 10 to 19 gives 2, and 1 to 19 below
        /// that gives 1. For example, Energy 15 loads PhysicalstoreIcon2.png. The icon is hidden
        /// when the flag is off, the energy is below 1, or the item is not in the Normal state.
        /// </summary>
        public void SetActivityState(bool isShowPowerActivity)
        {
            int state;
            if (_shopItemObj.Energy >= 20)  state = 3;
            else if (_shopItemObj.Energy >= 10)  state = 2;
            else if (_shopItemObj.Energy >= 1)  state = 1;
            else state = 0; 

            if (!isShowPowerActivity || state == 0 || _shopItemObj.StateType != ShopItemStateType.Normal)
            {
                ImagePower.gameObject.SetActive(false);
                return;
            }
           
            ImagePower.gameObject.SetActive(true);
            ImagePower.sprite = LoadAsset<Sprite>(PathUtils.Combine(TextureDir, $"PhysicalstoreIcon{state}.png"));
        }
        
        [Event(EventIdDef.ShopItemStateChange)]
        public void OnShopItemStateChange(IEvent e)
        {
            // The event context is a list of ShopIds; this item redraws only when its own id is in
            // it.
            var parm = e.GetContext() as List<int>;
            if (parm.Contains(_shopItemObj.ShopId))
            {
                SetInfo();
            }
        }
        
        [ComponentEvent("Tip", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void ShowTipInfo()
        {
            // Opens the detail page by sending the whole item object.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.OpenShopPageDetail, _shopItemObj);
        }

        [ComponentEvent("PurchaseButton", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void Purchase()
        {
            // A diamond cost always goes to the diamond purchase flow without any local
            // affordability check.
            if (_shopItemObj.CostType == ShopItemCostType.Diamond)
            {
                var context = new ShopItemContext(_shopItemObj, ItemImage.transform.position);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BuyDiamondShow, context);
                return;
            }
            
            // A coin cost without enough gold also opens the diamond purchase flow instead of the
            // notification below.
            if (_shopItemObj.CostType == ShopItemCostType.Coin && !_shopModule.CouldBuy(ResourceType.Gold, _shopItemObj.CostNum))
            {
                var context = new ShopItemContext(_shopItemObj, ItemImage.transform.position);
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BuyDiamondShow, context);
                return;
            }

            // Coin costs that passed the gold check are checked a second time here through the
            // mapped resource type. Other cost types fail with the ID_200120 notification.
            var type = _shopModule.GetResourceTypeByShopCostType(_shopItemObj.CostType);
            if (!_shopModule.CouldBuy(type, _shopItemObj.CostNum))
            {
                Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200120");
                return;
            }

            var shopItemContext = new ShopItemContext(_shopItemObj, ItemImage.transform.position);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BuyItemUseResource, shopItemContext);
        }

        [ComponentEvent("ReceiveButton", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void ClickGetButton()
        {
            var shopItemContext = new ShopItemContext(_shopItemObj, ItemImage.transform.position);
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.BuyItemUseResource, shopItemContext);
        }

        protected override bool OnClose()
        {
            // Unregisters before base close so the guide does not keep a key for a closed item.
            UnRegisterGuideItems();
            return base.OnClose();
        }
    }

    /// <summary>
    /// Carries the purchased item and the item image's world position to event handlers.
    /// </summary>
    public class ShopItemContext
    {
        public readonly ShopItemObj ShopItemObj;
        public readonly Vector3 IconPosition;

        public ShopItemContext(ShopItemObj shopItem, Vector3 iconPosition)
        {
            ShopItemObj = shopItem;
            IconPosition = iconPosition;
        }
    }
}
