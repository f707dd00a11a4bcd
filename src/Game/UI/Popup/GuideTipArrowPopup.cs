/*
 * Shows or hides a guide arrow over a goods entity. Each refresh evaluates IsShow and sets
 * visibility, and a FogUpdate event triggers a refresh. Star and Fork goods show the arrow when
 * they are idle and the guide-tips module allows Star arrow tips. ResourcesTree goods show it when
 * idle, when they hold no pending drops, when property 223 is above zero, and when the module
 * allows ResourcesTree tips. Any other type hides the arrow.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Guide;
using vFrame.Core.Events;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GuideTipsPopup.prefab")]
    public class GuideTipArrowPopup : UIObject
    {
        private GoodsEntity _entity;

        protected override async UniTask<bool> OnOpen(object context)
        {
            _entity = context as GoodsEntity;
            await base.OnOpen(context);
            return true;
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            var isShow = IsShow();
            // Visibility is decided before the base refresh runs.
            SetVisible(isShow);
            return base.OnRefresh(context);
        }

        private bool IsShow()
        {
            var goodsType = (GoodsTypeDef)_entity.GetIntProperty(GoodsPropertyDef.GoodsType);
            switch (goodsType)
            {
                case GoodsTypeDef.Star:
                case GoodsTypeDef.Fork:
                    return IsShowGuideTipArrow();
                case GoodsTypeDef.ResourcesTree:
                    return IsResTreeShowGuideTipArrow();
            }

            return false;
        }

        private bool IsShowGuideTipArrow()
        {
            if (_entity.State != GoodsStateDef.Idle) return false;
            // Only Star and Fork reach here from IsShow, and both check the Star tip type.
            var goodsType = (GoodsTypeDef)_entity.GetIntProperty(GoodsPropertyDef.GoodsType);
            switch (goodsType)
            {
                case GoodsTypeDef.Star:
                case GoodsTypeDef.Fork:
                    return GetModule<GuideTipsActionModule>().IsShowArrowTips(ResourcesTypeDef.Star);
            }

            return false;
        }
        
        private bool IsResTreeShowGuideTipArrow()
        {
            if (_entity.State != GoodsStateDef.Idle) return false;
            // A tree still holding uncollected drops shows no arrow; a null DropItems list counts
            // as empty.
            if (_entity.DropItems != null && !_entity.DropItems.IsEmpty()) return false;
            // A zero or negative value for property 223 hides the arrow.
            if (_entity.GetIntProperty(223) <= 0) return false;
            return GetModule<GuideTipsActionModule>().IsShowArrowTips(ResourcesTypeDef.ResourcesTree);
        }

        [Event(EventIdDef.FogUpdate)]
        public async UniTaskVoid OnFogUpdate(IEvent e)
        {
            await Refresh();
        }
    }
}
