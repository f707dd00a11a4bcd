/*
 * Draws one gift entry of the shop list and turns its button presses into shop events. OnRefresh
 * takes a ManualShopItemObj, stores it, resets every panel and fills names, amounts and price. It
 * then shows one of three states: the normal panel, the expired panel, or the locked panel with
 * its area condition. Both the purchase and the receive buttons call Purchase, which checks gold
 * against the price and dispatches either a buy event or a not-enough-gold event. For free gifts,
 * the receive button is registered with the guide arrow module on refresh and unregistered in
 * OnClose.
 */
using System;
using Clientproto;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.SpiritConf;
using Text = UnityEngine.UI.Text;

namespace Hotfix.Game.UI.ManualShop.ItemClass
{
    public class GiftItem : UIItem
    {
        private readonly AreaModule _areaModule = GetModule<AreaModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();
        private readonly ManualShopModule _manualShopModule = GetModule<ManualShopModule>();

        /// <summary>
        /// The item from the latest refresh. Purchase reads it, and so do the lock checks and the
        /// guide-arrow register and unregister calls.
        /// </summary>
        private ManualShopItemObj _shopItemObj;

        // 礼包
        [GameObject("NormalContent")]
        public GameObject GiftNormal;

        [GameObject("ImageLocked")]
        public GameObject ImageLocked;

        [Component("ImageLocked/TextCondition")]
        public UIText TextCondition;

        [Component("NormalContent/Name")]
        public UIText GiftNormalName;

        [Component("OverContent/Name")]
        public UIText GiftOverName;

        [Component("NormalContent/GetNumBG/Manual/GetNum")]
        public UIText GiftNormalGetNum;

        [Component("NormalContent/PurchaseButton/Content/CostNum")]
        public UIText GiftNormalCostNum;

        [GameObject("NormalContent/AddNumContent")]
        public GameObject GiftNormalAddContent;

        [Component("NormalContent/AddNumContent/ImageBG/Manual/GetNum")]
        public UIText GiftNormalAddNum;

        [GameObject("NormalContent/ReceiveButton")]
        public GameObject GiftNormalReceiveBtn;

        // 过期礼包
        [GameObject("OverContent")]
        public GameObject GiftOver;
        [GameObject("NormalContent/PurchaseButton")]
        public GameObject GiftNormalPurchaseBtn;
        
        [GameObject("NormalContent/BadgeBG/EFF_TiLiShop3")]
        public GameObject EffLightObj;
        [GameObject("NormalContent/EFF_TiLiShop3_1")]
        public GameObject EffSparkleObj;

        [Component("NormalContent/ItemImage")]
        public UIImage NormalImage;
        [Component("OverContent/ItemImage")]
        public UIImage OverImage;

        /// <summary>
        /// Restores the default layout before each refresh. A reused entry must not keep the panels
        /// of the item it showed before. The receive button starts hidden and only FreeGiftSet
        /// shows it again.
        /// </summary>
        private void Reset()
        {
            GiftNormal.SetActive(true);
            GiftNormalReceiveBtn.SetActive(false);
            GiftOver.SetActive(false);
            ImageLocked.SetActive(false);
        }

        #region EventHandle
        [ComponentEvent("NormalContent/PurchaseButton", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [UsedImplicitly]
        public void GiftPurchase()
        {
            Purchase();
        }
        
        [ComponentEvent("NormalContent/ReceiveButton", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [UsedImplicitly]
        public void GiftReceive()
        {
            Purchase();
        }
        #endregion
        
        /// <summary>
        /// Only Gold and Diamond are compared against the player's balance. Any other resource type
        /// returns false, so the entry treats it as unaffordable.
        /// </summary>
        private bool CouldBuy(ResourceType costType, int num)
        {
            switch (costType)
            {
                case ResourceType.Gold:
                    return _playerModule.Gold >= num;
                case ResourceType.Diamond:
                    return _playerModule.Diamond >= num;
            }

            return false;
        }

        /// <summary>
        /// The check is made against gold with the stored price for both buttons. On success, the
        /// dispatched tuple pairs the item with false. For example, with 50 gold and a price of 80,
        /// the not-enough-gold event is sent with the item instead of the buy event.
        /// </summary>
        private void Purchase()
        {
            if (CouldBuy(ResourceType.Gold, _shopItemObj.Price))
            {
                var tuple = new Tuple<ManualShopItemObj, bool>(_shopItemObj, false);
                GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.ManualShop_BuyGift, tuple);
            }
            else 
            {
                GameApp.Instance().GetEventDispatcher().DispatchEvent(GameEvent.ManualShop_OpenGoldNotEnough, _shopItemObj);
            }
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            var shopItemObj = context as ManualShopItemObj;
            
            // A null context, or one that is not a ManualShopItemObj, gives null here.
            InitSet(shopItemObj);
            
            return base.OnRefresh(context);
        }

        private void InitSet(ManualShopItemObj shopItemObj)
        {
            EffLightObj.SetActive(true);
            EffSparkleObj.SetActive(true);
            // The item must be stored before SetInfo and RegisterElement run, because both read
            // the field rather than the argument.
            SaveObj(shopItemObj);
            
            SetInfo(_shopItemObj);

            RegisterElement();
        }

        private void SaveObj(ManualShopItemObj shopItemObj)
        {
            _shopItemObj = shopItemObj;
        }

        private void SetInfo(ManualShopItemObj shopItemObj)
        {
            // Reset must run first. The steps below only switch extra panels on or off from that
            // default.
            Reset();
            
            // GiftSet points BtnTransform at the purchase button. For free gifts, FreeGiftSet then
            // overwrites it with the receive button, so this order decides which button the item
            // reports.
            GiftSet(shopItemObj);
            
            if (_shopItemObj.Type == ManualShopItemType.FreeGift)
            {
                FreeGiftSet(shopItemObj);
            }
            
            // Expired gifts return early and skip the unlock check, so the expired panel is never
            // replaced by the locked panel.
            if (shopItemObj.StateType == ManualShopItemStateType.OverLocked)
            {
                OverLockedSet(shopItemObj);
                return;
            }

            // The item type, cast to int, is used as the config row number.
            if (!IsUnLocked((int)shopItemObj.Type))
            {
                LevelLockedSet(shopItemObj);
            }
        }

        /// <summary>
        /// Looks up the "Scene" config by current scene id and "Number" id. A missing record counts
        /// as unlocked. Under an area condition, the entry is unlocked only if that area exists and
        /// is Active. Any other condition type counts as unlocked.
        /// </summary>
        private bool IsUnLocked(int id)
        {
            if (!GameApp.Instance().GetConfigReader().TryGetRecord("Scene", _sceneModule.CurrentSceneId, "Number", id, out SpiritConf_Name_Record cfgRecord)) 
                return true;
            
            if (cfgRecord.UnLockCondition == (int)SpiritUnLockCondition.Area)
            {
                var area = GetModule<AreaModule>().GetArea(cfgRecord.ConditionValue);
                // The property pattern is false for a null area, so an unknown area counts as
                // locked.
                return area is { State: AreaState.Active };
            }

            return true;
        }
        
        private void GiftSet(ManualShopItemObj shopItemObj)
        {
            GiftNormalName.text = LocalizationUtils.GetLocalizedText(shopItemObj.NameLocalizeId);
            // The expired panel shows the same localized name as the normal panel.
            GiftOverName.text = GiftNormalName.text;
            GiftNormalGetNum.text = shopItemObj.Action.ToString();
            GiftNormalAddNum.text = shopItemObj.ExAction.ToString();
            GiftNormalCostNum.text = shopItemObj.Price.ToString();
            // BtnTransform is written on the stored item, so the button transform is kept on that
            // shared object.
            _shopItemObj.BtnTransform = GiftNormalPurchaseBtn.transform;
        }

        private void FreeGiftSet(ManualShopItemObj shopItemObj)
        {
            GiftNormalReceiveBtn.SetActive(true);
            _shopItemObj.BtnTransform = GiftNormalReceiveBtn.transform;
        }

        private void OverLockedSet(ManualShopItemObj shopItemObj)
        {
            GiftNormal.SetActive(false);
            GiftOver.SetActive(true);
            ImageLocked.SetActive(false);
        }
        
        /// <summary>
        /// Hides both content panels and shows the lock overlay. If the config record is missing,
        /// the condition text is left as it was.
        /// </summary>
        private void LevelLockedSet(ManualShopItemObj shopItemObj)
        {
            GiftNormal.SetActive(false);
            GiftOver.SetActive(false);
            ImageLocked.SetActive(true);

            if (!GameApp.Instance().GetConfigReader().TryGetRecord("Scene", _sceneModule.CurrentSceneId, "Number", (int)shopItemObj.Type, out SpiritConf_Name_Record cfgData)) return;
            var area = _areaModule.GetArea(cfgData.ConditionValue);
            // When no area matches, the raw condition value is shown as text. For example, a
            // missing area 7 shows "7".
            var areaName = area != null ? LocalizationUtils.GetLocalizedText(area.AreaName) : cfgData.ConditionValue.ToString();
            TextCondition.SetLocalizeId("ID_SHOPITEM_AREALOCK", areaName);
        }

        /// <summary>
        /// Only free gifts register their receive button with the guide arrow module.
        /// UnRegisterElement keeps the same type check so that both calls act on the same entries.
        /// </summary>
        private void RegisterElement()
        {
            var guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
            if (_shopItemObj.Type != ManualShopItemType.FreeGift)
            {
                return;
            }
            
            guideTipsArrowModule.RegisterElement(GuideTipsArrowUIElement.BuyPhysicalFreeButton, GiftNormalReceiveBtn.transform);
        }

        private void UnRegisterElement()
        {
            var guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
            if (_shopItemObj.Type != ManualShopItemType.FreeGift)
            {
                return;
            }
            
            guideTipsArrowModule.UnRegisterElement((int)GuideTipsArrowUIElement.BuyPhysicalFreeButton);
        }

        protected override bool OnClose()
        {
            UnRegisterElement();
            return base.OnClose();
        }
    }
}
