/*
 * Draws one entry of the recharge shop. It fills the entry from a RechargeShopItemObj: picture,
 * name, diamond count, bonus coin count, an optional tag and the price. The purchase button does
 * not buy anything itself; it dispatches a ClickRecharge event with the stored object for the shop
 * panel to handle. When the entry is opened, the purchase button's transform is also written back
 * into the object, so the panel can later start reward effects from that button.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using vFrame.UI;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.RechargeShop;
using Game;
using Game.Constant;
using Hotfix.Game.Scenes.Board;

namespace Hotfix.Game.UI.RechargeShop
{
    public class RechargeShopItem : UIItem
    {
        /// <summary>
        /// The entry currently shown. Purchase sends this object, and SetInfo reads the tag id from
        /// it.
        /// </summary>
        private RechargeShopItemObj _rechargeShopItemObj;
        private PayModule _payModule = View.GetModule<PayModule>();

        [Component("NormalContent/ItemName")]
        public UIText ItemName;

        [Component("NormalContent/ItemImage")]
        public UIImage ItemImage;

        [Component("NormalContent/GetNum")]
        public UIText GetNum;

        [GameObject("NormalContent")]
        public GameObject NormalContent;

        [GameObject("NormalContent/AddContent")]
        public GameObject AddContent;

        [Component("NormalContent/AddContent/Image/Add/AddNum")]
        public UIText AddNum;

        [Component("NormalContent/PurchaseButton/Text/CostNum")]
        public UIText CostNum;

        [GameObject("SpecialGiftContent")]
        public GameObject SpecialGiftContent;

        [GameObject("NormalContent/PurchaseButton")]
        public GameObject PurchaseBtn;

        /// <summary>
        /// Diamond effect objects filled from the numbered EFF_BaoShi paths. ResetEffect indexes
        /// them together with EffDiamondGlows, so both lists are expected to be the same length.
        /// </summary>
        [GameObject("NormalContent/EFF_BaoShi${range}", 1, 6)]
        public List<GameObject> EffDiamonds;

        [GameObject("NormalContent/EFF_BaoShiGlow${range}", 1, 6)]
        public List<GameObject> EffDiamondGlows;

        [GameObject("NormalContent/Tag")]
        public GameObject Tag;

        [Component("NormalContent/Tag/Image")]
        public UIImage TagImage;

        [Component("NormalContent/Tag/Image/Text")]
        public UIText TagText;
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a RechargeShopItemObj. The view is filled before the base open
            // runs.
            RechargeShopItemObj rechargeShopItemObj = context as RechargeShopItemObj;
            SetTextAndImage(rechargeShopItemObj);
            return base.OnOpen(context);
        }
        
        [ComponentEvent("NormalContent/PurchaseButton", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void Purchase()
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ClickRecharge, _rechargeShopItemObj);
        }

        private void SetTextAndImage(RechargeShopItemObj rechargeShopItemObj)
        {
            // SaveObj must run before SetInfo, because SetInfo reads the tag id through
            // _rechargeShopItemObj.
            SaveObj(rechargeShopItemObj);
            SetInfo(rechargeShopItemObj);
        }

        private void SaveObj(RechargeShopItemObj rechargeShopItemObj)
        {
            _rechargeShopItemObj = rechargeShopItemObj;
            // Stores the purchase button's transform in the shared object.
            // RechargeShopPanel.PlayEffect uses its position as the start point for the reward
            // effect.
            rechargeShopItemObj.BtnTransform = PurchaseBtn.transform;
        }

        

        private void SetInfo(RechargeShopItemObj rechargeShopItemObj)
        {
            // Hides the tag and the coin bonus first. A reused entry then shows them only if its
            // new data has them.
            ResetAll();
            ItemImage.sprite = this.LoadAsset<Sprite>(rechargeShopItemObj.Path);
            ItemName.text = LocalizationUtils.GetLocalizedText(rechargeShopItemObj.NameLocalizeId);
            if (rechargeShopItemObj.ShopDic.ContainsKey(RechargeAwardType.Diamond))
            {
                // Only the first amount in each award list is shown.
                GetNum.text = rechargeShopItemObj.ShopDic[RechargeAwardType.Diamond][0].ToString();
            }
            if (rechargeShopItemObj.ShopDic.ContainsKey(RechargeAwardType.Coin))
            {
                AddContent.SetActive(true);
                AddNum.text = rechargeShopItemObj.ShopDic[RechargeAwardType.Coin][0].ToString();
            }
            if (!string.IsNullOrEmpty(_rechargeShopItemObj.TextLocalizeId))
            {
                Tag.SetActive(true);
                TagImage.sprite = this.LoadAsset<Sprite>(rechargeShopItemObj.LabelPath);
                TagText.text = LocalizationUtils.GetLocalizedText(rechargeShopItemObj.TextLocalizeId);
            }
            // The store's localized price is used when the product is known. Otherwise CostNum is
            // treated as cents, so 499 becomes "$ 4.99" (group separators follow the current
            // culture).
            Product productInfo = _payModule.GetProductInfo(rechargeShopItemObj.PayId);
            CostNum.text = productInfo != null ? productInfo.metadata.localizedPriceString : $"$ {rechargeShopItemObj.CostNum / 100d:N2}";
        }

        /// <summary>
        /// Turns on only the effect and glow at the given index and turns off the rest. An index
        /// outside the list turns them all off.
        /// </summary>
        public void ResetEffect(int index)
        {
            for (int i = 0; i < EffDiamonds.Count; i++)
            {
                EffDiamonds[i].SetActive(i == index);
                EffDiamondGlows[i].SetActive(i == index);
            }
        }

        private void ResetAll()
        {
            Tag.SetActive(false);
            AddContent.SetActive(false);
            SpecialGiftContent.SetActive(false);
            NormalContent.SetActive(true);
        }
    }
}
