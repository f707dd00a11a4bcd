/*
 * A shop entry whose item is paid for by watching a rewarded ad. OnRefresh takes a
 * ManualShopItemObj as context and stores it. It then switches on two effect objects, writes the
 * item's Action value into the count text and gives the item the purchase button's transform. If
 * the player module reports a no-ads purchase, the cost icon is replaced with a sprite loaded
 * asynchronously. A click records the ad type, shows the ad and, on result code 0, counts the ad
 * and dispatches PlayAdFinish and ManualPurchase; code 2 and every other code show different
 * notifications.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Player;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.ManualShop.ItemClass
{
    public class AdvertiseItem : UIItem
    {
        [Component("NormalContent/ItemImage")]
        public UIImage NormalImage;

        [Component("OverContent/ItemImage")]
        public UIImage OverImage;

        [Component("NormalContent/Name")]
        public UIText NormalName;

        [Component("NormalContent/GetNumBG/Manual/GetNum")]
        public UIText TextPowerNum;

        [Component("NormalContent/PurchaseButton")]
        public Transform ButtonPurchase;

        [Component("NormalContent/PurchaseButton/AD/CostItem")]
        public UIImage CostItemImage;
        /// <summary>
        /// Loaded into CostItemImage only when HasBuyNoAds returns true; nothing here sets the
        /// original icon back afterwards.
        /// </summary>
        private const string CostItemImageNoAds = "Assets/Bundles/UI/UICommon/Textures/NOAds.png";

        [Component("OverContent/Name")]
        public UIText OverName;

        [GameObject("NormalContent/BadgeBG/EFF_TiLiShop2")]
        public GameObject EffLightObj;
        [GameObject("NormalContent/EFF_TiLiShop2_1")]
        public GameObject EffSparkleObj;
        
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();
        /// <summary>
        /// Stays null until the first refresh, and is replaced on every later refresh.
        /// </summary>
        private ManualShopItemObj _shopItemObj;

        private void Reset()
        {
            
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // The as cast gives null for any context that is not a ManualShopItemObj.
            var shopItemObj = context as ManualShopItemObj;
            await InitSet(shopItemObj);
            return true;
        }

        private async UniTask InitSet(ManualShopItemObj shopItemObj)
        {
            // Both effects are switched on again on every refresh, whatever state they were left
            // in.
            EffLightObj.SetActive(true);
            EffSparkleObj.SetActive(true);
            SaveObj(shopItemObj);
            await SetInfo(_shopItemObj);
        }

        private void SaveObj(ManualShopItemObj shopItemObj)
        {
            _shopItemObj = shopItemObj;
        }

        private async UniTask SetInfo(ManualShopItemObj shopItemObj)
        {
            Reset();
            await AdvertiseSet(shopItemObj);
        }

        private async UniTask AdvertiseSet(ManualShopItemObj shopItemObj)
        {
            // The button transform is written onto the item object that the click handler later
            // sends with ManualPurchase.
            shopItemObj.BtnTransform = ButtonPurchase; 
            TextPowerNum.text = $"{shopItemObj.Action}";
            if (_playerModule.HasBuyNoAds(out _))
            {
                UIImage costItem = CostItemImage.GetComponent<UIImage>();
                Sprite costItemSprite = await LoadAssetAsync<Sprite>(CostItemImageNoAds);
                costItem.sprite = costItemSprite;
            }
        }

        [ComponentEvent("NormalContent/PurchaseButton", ViewDef.ViewEventType.ButtonClick,
            SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnPurchaseClick()
        {
            // Copying the fields into locals before the await means the dispatched item is the one
            // present at click time, even if a refresh replaces _shopItemObj while the ad is
            // playing.
            PlayerModule playerModule = _playerModule;
            ManualShopModule manualShopModule = _manualShopModule;
            ManualShopItemObj shopItemObj = _shopItemObj;
            // AdType is set before the ad is shown, and the module's advertising type is read
            // again after the ad for the report.
            _playerModule.AdType = manualShopModule.GetAdvertisingType();
            // The await is cancelled through the item's destroy token if the item is destroyed
            // while the ad is showing.
            int code = await HotfixApp.Instance().GetAdManager().ShowRewardedAd(GetDestroyCancellationToken());
            switch (code)
            {
                case 0:
                    playerModule.AddPlayAdCount(1);
                    AdvertisingUtils.PlayRewardAdFinish(manualShopModule.GetAdvertisingType(), playerModule.UID);
                    var ev = GameApp.Instance().GetEventDispatcher();
                    ev.DispatchEvent(EventIdDef.PlayAdFinish);
                    // ManualShopPanel.Purchase unpacks the bool as isScratch, so false marks this
                    // as a non-scratch purchase.
                    ev.DispatchEvent(EventIdDef.ManualPurchase, new Tuple<ManualShopItemObj, bool>(shopItemObj, false));
                    break;
                case 2:
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_NOAD");
                    break;
                default:
                    HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_ADVERTISING_FAILURE");
                    break;
            }
        }
    }
}
