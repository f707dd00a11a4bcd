/*
 * Shows a craftsmen progress bar for a goods entity. OnOpen only stores the entity, and the fill
 * is computed only when OnRefresh runs.
 */
namespace Hotfix.Game.UI.Popup
{
    using Cysharp.Threading.Tasks;
    using UnityEngine.UI;
    using Engine.Views.Attributes;
    using Engine.Views;
    using Entities;
    using vFrame.UI;
    using Hotfix.Common.Utils;
    using Hotfix.Common.Constant;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CraftsmenSliderPopup.prefab")]
    public class CraftsmenSliderPopup : UIObject
    {
        [Component("PanelBG/ImageFillBG/ImageFill")]
        public UIImage ImageFill;

        private GoodsEntity _goodsEntity;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _goodsEntity = context as GoodsEntity;
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateVew();
            return true;
        }

        /// <summary>
        /// The fill is the entity's craftsmen progress divided by a total read from FunctionUtils;
        /// 30 of 120 gives 0.25. Float division means a total of zero yields infinity or NaN rather
        /// than an exception.
        /// </summary>
        private void UpdateVew()
        {
            int progress = _goodsEntity.GetIntProperty((int)GoodsProperty.CraftsmenProgress);
            int totalProgress = FunctionUtils.GetIntValue(26);
            ImageFill.fillAmount = (float) progress / totalProgress;
        }
    }
}
