/*
 * Window that offers a land gift for either real money or diamonds, depending on an int switch
 * read when the window opens. OnOpen requires a LandContext and fills the UI in InitUI before
 * running the base open. The money button goes through PayModule.Purchase. The diamond button
 * checks and subtracts diamonds itself, then updates the land state through BuyLandModule. The
 * castle button opens LandRewardPanel as a sub view with the same context. Every close path uses
 * CloseSelf.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using global::Game;
using global::Game.Core.Configs;
using Game.Utils;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.Pay.Shipping;
using Hotfix.Game.Modules.Scene;
using System;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Player;
using UnityEngine;
using UnityEngine.UI;
using XlsxConvert.Auto.PayConf;
using Debug = UnityEngine.Debug;
using UIImage = vFrame.UI.UIImage;
using UIText = vFrame.UI.UIText;
using static Hotfix.Common.Constant.ViewDef;
using Sprite = UnityEngine.Sprite;

namespace Hotfix.Game.UI.Land
{

    [Asset("Assets/Bundles/UI/UIView/BuyLandGift/Prefabs/BuyLandPanel.prefab"), UIView("Window")]
    public class BuyLandPanel : UIPanel
    {
        private readonly PayModule _payModule = GetModule<PayModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        /// <summary>
        /// ShippingBuyLand uses this reader to look up the island pay record by gift id.
        /// </summary>
        private readonly IConfigReader _reader = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
        [Component("SafeArea/LandGift/TextGiftName")]
        public UIText TextTitle;
        [Component("SafeArea/LandGift/ButtonBuy/TextPrice")]
        public UIText TextPrice;
        [Component("SafeArea/LandGift/ButtonBuy_Coin/TextPrice")]
        public UIText TextPriceCoin;
        [Component("SafeArea/LandGift/ButtonBuy")]
        public RectTransform ButtonBuyMoney;
        [Component("SafeArea/LandGift/ButtonBuy_Coin")]
        public RectTransform ButtonBuyCoin;
        [Component("SafeArea/ImageLand")]
        public UIImage ImageIcon;
        [Component("SafeArea/TextDesc")]
        public UIText TextDesc;
        private LandContext _landContext;
        private bool _isClickClose = false;
        /// <summary>
        /// A value of 1 means the money price is shown. Any other value means the diamond price is
        /// shown.
        /// </summary>
        private int _isMoneyBuy=0;
        protected override async UniTask<bool> OnOpen(object context)
        {
            // Any other context logs an error and returns false without calling the base OnOpen.
            if (context is LandContext landContext)
            {
                _landContext = landContext;
                await InitUI();
                return await base.OnOpen(context);
            }
            Debug.LogError("BuyLandPanel invalid context!");
            return false;
        }

        private async UniTask InitUI()
        {
            // The value read here chooses which buy button is visible. It is also stored so that
            // the price text below matches the chosen mode.
            _isMoneyBuy = FunctionUtils.GetIntValue(2001);
            if (_isMoneyBuy == 1)
            {
                ButtonBuyMoney.gameObject.SetActive(true);
                ButtonBuyCoin.gameObject.SetActive(false);
            }
            else
            {
                ButtonBuyMoney.gameObject.SetActive(false);
                ButtonBuyCoin.gameObject.SetActive(true);
            }

            var product = _payModule.GetProductInfo(_landContext.PayId);
            TextTitle.text = _landContext.Name.GetLocalizedText();
            if (_isMoneyBuy == 1)
            {
                // If the store has no product or no metadata, Price is treated as hundredths. For
                // example, 499 displays as "$4.99".
                TextPrice.text = product?.metadata == null ? $"${_landContext.Price/100d:N2}" : product.metadata.localizedPriceString;
            }
            else
            {
                TextPriceCoin.text = $"{_landContext.Diamond}";
            }
            
            // The icon file name is appended to the textures folder. The load is awaited, so
            // OnOpen does not finish until the sprite is assigned.
            ImageIcon.sprite = await this.LoadAssetAsync<Sprite>(
                PathUtils.Combine("Assets/Bundles/UI/UIView/BuyLandGift/Textures/", _landContext.Icon));
        }

        [ComponentEvent("SafeArea/LandGift/ButtonBuy", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonBuyClick()
        {
            // The panel closes only when Purchase reports success. Otherwise it stays open.
            var result = await _payModule.Purchase(EmShopType.EmShop_Island, _landContext.GiftId, ShippingExtraData.Default);
            if (result)
            {
                await CloseSelf();
            }
        }
        
        [ComponentEvent("SafeArea/LandGift/ButtonBuy_Coin", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonBuyCoinClick()
        {
            // If there are not enough diamonds, a notice is shown and nothing is subtracted.
            if (_playerModule.Diamond < _landContext.Diamond)
            {
                 Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_200096");
                return;
            }
            // The land state changes only after the diamonds have been subtracted. The panel
            // closes whatever ShippingBuyLand returns.
            if (_playerModule.SubtractionPlayerResources(ResourceType.Diamond, _landContext.Diamond))
            {
                ShippingBuyLand(_landContext.GiftId);
                await CloseSelf();
            }
        }


        /// <summary>
        /// Returns false if no island record has this GiftId, or if BuyLandModule cannot change the
        /// land state. The record is used only as an existence check.
        /// </summary>
        private bool ShippingBuyLand(int giftId)
        {
            var landConfigData = _reader.GetRecord<PayConf_Islands_Record>("GiftId", giftId);
            if (landConfigData == null) return false;
            if (!GetModule<BuyLandModule>().ChangeLandStateByGiftId(giftId, true))
            {
                UnityEngine.Debug.LogError("PosPBuyLand get landContext fail!");
                return false;
            }

            return true;
        }

        [ComponentEvent("SafeArea/ButtonCastle", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonCastleClick()
        {
            await this.CreateSubView<LandRewardPanel>(Transform, _landContext);
        }

        /// <summary>
        /// Both the close button and the panel root ("/") close the window.
        /// </summary>
        [ComponentEvent("SafeArea/LandGift/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnButtonRecycle()
        {
            await CloseSelf();
        }

        private async UniTask CloseSelf()
        {
            // This guard keeps the close animation and Recycle to a single run, even with repeated
            // clicks.
            if(_isClickClose || GameObject==null) return;
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
