/*
 * Stores a goods entity on open and, when UpdateView is called, passes the entity's width and its
 * integer property 223 to the grid slider subview to lay out the grid. Opening does not build the
 * layout; the layout appears only through UpdateView.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common;
using UnityEngine;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GridSliderPopup.prefab")]
    public class GridSliderPopup : UIObject
    {
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private GoodsEntity _entity;

        [Component("PanelBG")]
        public Transform PanelBg;
        
        [SubView("PanelBG/CommonComponentsGridSlider")]
        public CommonComponentsGridSlider Slider;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // UpdateView reads properties from this with no null check, so the popup must be
            // opened with a GoodsEntity first.
            _entity = context as GoodsEntity;
            return true;
        }

        public async UniTask UpdateView()
        {
            var width = _entity.GetIntProperty(GoodsPropertyDef.Width);
            var height = _entity.GetIntProperty(223);
            await Slider.RefreshGridLayOut(width,height);
        }
    }
}
