/*
 * Shows one gift entry in the manual shop and sends a purchase request when it is clicked. On each
 * refresh, OnRefresh passes the context to InitSet. InitSet stores the item first, because
 * SecondGiftSet writes the purchase button's transform onto that stored object. SetInfo then
 * resets visibility, fills the name, amount and price texts, and checks the current scene's config
 * for an area unlock condition. If that condition is not met, the normal content is hidden and a
 * locked image shows the required area's name. Both buttons dispatch the same ManualPurchase event
 * carrying the stored item.
 */
using System;
using UnityEngine;
using vFrame.UI;
using vFrame.Core.Singletons;
using Cysharp.Threading.Tasks;
using UnityEngine.UI;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.Modules.Scene;
using Game.Constant;

namespace Hotfix.Game.UI.ManualShop.ItemClass
{
    public class SecondGiftItem : UIItem
    {
        /// <summary>
        /// Both modules are fetched once, when the item is constructed, and are then used by the
        /// lock checks.
        /// </summary>
        private readonly AreaModule _areaModule = View.GetModule<AreaModule>();
        private readonly SceneModule _sceneModule = View.GetModule<SceneModule>();
        private ManualShopItemObj _shopItemObj;

        //礼包界面正常状态
        [GameObject("NormalContent")]
        public GameObject SecondGiftNormal;
        //礼包界面未解锁区域状态
        [GameObject("ImageLocked")]
        public GameObject ImageLocked;
        /// <summary>
        /// Filled only by LevelLockedSet, with the name of the area the gift waits for.
        /// </summary>
        [Component("ImageLocked/TextCondition")]
        public UIText TextCondition;      
        //礼包界面名称（正常）
        [Component("NormalContent/Name")]
        public UIText SecondGiftNormalName;
        //礼包界面名称（卖光了）
        [Component("OverContent/Name")]
        public UIText SecondGiftOverName;
        //获得数量（正常）
        [Component("NormalContent/GetNumBG/Manual/GetNum")]
        public UIText SecondGiftNormalGetNum;
        //花费数量（正常）
        [Component("NormalContent/PurchaseButton/Content/CostNum")]
        public UIText SecondGiftNormalCostNum;
        //领取按钮
        [GameObject("NormalContent/ReceiveButton")]
        public GameObject SecondGiftNormalReceiveBtn;
        //礼包界面（卖光了）节点
        [GameObject("OverContent")]
        public GameObject SecondGiftOver;
        //购买按钮（正常）
        [GameObject("NormalContent/PurchaseButton")]
        public GameObject SecondGiftNormalPurchaseBtn;
        //背景亮图
        [GameObject("NormalContent/BadgeBG/EFF_TiLiShop4")]
        public GameObject EffLightObj;
        //背景闪光
        [GameObject("NormalContent/EFF_TiLiShop4_1")]
        public GameObject EffSparkleObj;

        //道具图片（普通）
        [Component("NormalContent/ItemImage")]
        public UIImage NormalImage;
        //道具图片（卖光了）
        [Component("OverContent/ItemImage")]
        public UIImage OverImage;

        /// <summary>
        /// Restores the default layout on every refresh, so a locked or sold-out state from an
        /// earlier refresh does not stay visible.
        /// </summary>
        private void Reset()
        {
            SecondGiftNormal.SetActive(true);
            SecondGiftNormalReceiveBtn.SetActive(false);
            SecondGiftOver.SetActive(false);
            ImageLocked.SetActive(false);
        }

        #region 点击事件

        [ComponentEvent("NormalContent/PurchaseButton",ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void GiftPurchase()
        {
            Purchase();
        }

        /// <summary>
        /// The receive button raises the same event as the purchase button, with the same
        /// arguments.
        /// </summary>
        [ComponentEvent("NormalContent/ReceiveButton",ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public void GiftReceive()
        {
            Purchase();
        }

        /// <summary>
        /// The event carries the item stored by the most recent refresh, paired with false.
        /// </summary>
        private void Purchase()
        {
            //创建购买整套礼包弹窗
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ManualPurchase,
                new Tuple<ManualShopItemObj,bool>(_shopItemObj,false));
        }
        #endregion

        /// <summary>
        /// A context that is not a ManualShopItemObj is cast to null before it reaches InitSet.
        /// </summary>
        protected override UniTask<bool> OnRefresh(object context = null)
        {
            var shopItemObj = context as ManualShopItemObj;
            InitSet(shopItemObj);
            return base.OnRefresh(context);
        }

        private void InitSet(ManualShopItemObj shopItemObj)
        {
            EffLightObj.SetActive(true);
            EffSparkleObj.SetActive(true);
            // Must run before SetInfo, because SecondGiftSet writes through _shopItemObj rather
            // than through its parameter.
            SaveObj(shopItemObj);
            SetInfo(_shopItemObj);
            
        }

        private void SaveObj(ManualShopItemObj shopItemObj)
        {
            _shopItemObj = shopItemObj;
        }

        private void SetInfo(ManualShopItemObj shopItemObj)
        {
            Reset();
            SecondGiftSet(shopItemObj);
            // The item's Type, cast to int, is the value looked up in the config's Number column.
            if (!IsUnLocked((int)shopItemObj.Type))
                LevelLockedSet(shopItemObj);
        }

        /// <summary>
        /// Returns true when the scene has no config record for this id, or when the record's
        /// UnLockCondition is anything other than 1. For condition 1, the area named by
        /// ConditionValue must exist and be in the UnLocked state. For example, if ConditionValue
        /// is 3 and area 3 is missing or still locked, the gift counts as locked.
        /// </summary>
        private bool IsUnLocked(int id)
        {
            XlsxConvert.Auto.SpiritConf.SpiritConf_Name_Record confRecord;
            if (!Singleton<global::Game.GameApp>.Instance().GetConfigReader().TryGetRecord("Scene", _sceneModule.CurrentSceneId, "Number",
                id, out confRecord))
                return true;

            if (confRecord.UnLockCondition == 1)
            {
                var area = View.GetModule<AreaModule>().GetArea(confRecord.ConditionValue);
                if (area == null || area.State != AreaModels.State.UnLocked)
                    return false;
                else
                    return true;
            }

            return true;
        }
        
        #region 礼包界面

        private void SecondGiftSet(ManualShopItemObj shopItemObj)
        {
            //设置名字
            SecondGiftNormalName.text = LocalizationUtils.GetLocalizedText(shopItemObj.NameLocalizeId);
            // The sold-out view reuses the localized name, so both states show the same text.
            SecondGiftOverName.text = SecondGiftNormalName.text;
            //设置数量
            SecondGiftNormalGetNum.text = shopItemObj.Action.ToString();
            //设置价格
            SecondGiftNormalCostNum.text = shopItemObj.Price.ToString();
            // The stored item object, which the purchase event later sends, also carries the
            // purchase button's transform.
            _shopItemObj.BtnTransform = SecondGiftNormalPurchaseBtn.transform;
        }

        //解锁条件未完成
        private void OverLockedSet(ManualShopItemObj shopItemObj)
        {
        }

        /// <summary>
        /// The locked image is shown before the config lookup, so a missing record leaves it
        /// visible with the condition text unchanged.
        /// </summary>
        private void LevelLockedSet(ManualShopItemObj shopItemObj)
        {
            SecondGiftNormal.SetActive(false);
            SecondGiftOver.SetActive(false);
            ImageLocked.SetActive(true);
            XlsxConvert.Auto.SpiritConf.SpiritConf_Name_Record confRecord;
            if (!Singleton<global::Game.GameApp>.Instance().GetConfigReader().TryGetRecord("Scene", _sceneModule.CurrentSceneId,
                "Number", (int) shopItemObj.Type, out confRecord))
                return;

            var area = _areaModule.GetArea(confRecord.ConditionValue);
            // If the area is not found, the raw ConditionValue number is shown instead of a
            // localized area name.
            string strArea = area != null
                ? LocalizationUtils.GetLocalizedText(area.AreaName)
                : confRecord.ConditionValue.ToString();
            TextCondition.SetLocalizeId("ID_SHOPITEM_AREALOCK", strArea);
        }
        #endregion
    }
}
