/*
 * Displays a level number and an experience fill bar. The entity from the open context is stored,
 * but the displayed values come only from SetProgress.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/HeroExpSliderPopup.prefab")]
    public class HeroExpSliderPopup : UIObject
    {
        private GoodsEntity _goodsEntity;

        [Component("PanelBG/ImageFillBG/ImageFill")]
        public UIImage ImageFill;
        
        [Component("PanelBG/ImageLevel/Level")]
        public UIText TextLevel;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _goodsEntity = context as GoodsEntity;
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            return true;
        }

        public void SetProgress(int level, long totalExp, int exp)
        {
            TextLevel.text = $"{level}";
            // The fill is exp divided by totalExp as floats. For example, exp 30 with totalExp 120
            // gives 0.25.
            ImageFill.fillAmount = (float)exp/(float)totalExp;
        }
    }
}
