/*
 * Shows a beast's star level and the goods it adds. OnOpen registers OnRewardItemEnabled with the
 * reward layout group. Each OnRefresh stores a BeastItemContext, sets the five stars and rebuilds
 * the reward list, whose icons fill in as the layout enables them.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/GodBeastItem.prefab")]
    public class GodBeastItem : UIItem
    {
        private BeastItemContext _beastItemContext;

        /// <summary>
        /// The range 1 to 5 yields five entries. ImageFills and Stars are parallel lists and are
        /// indexed together.
        /// </summary>
        [Component("ImageStarContent/StarItem${range}/ImageStar${range}/ImageFill${range}", 1, 5)]
        public List<UIImage> ImageFills;

        [Component("ImageStarContent/StarItem${range}", 1, 5)]
        public List<Transform> Stars;

        [SubView("HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<ItemIcon> ItemContent;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);

            ItemContent.SetItemEnabledAction(OnRewardItemEnabled);
            return true;
        }

        protected override UniTask<bool> OnRefresh(object context = null)
        {
           _beastItemContext = context as BeastItemContext;
            
            UpdateView();
            
           return base.OnRefresh(context);
        }

        private void UpdateView()
        {
            var curLevel = _beastItemContext.Level;
            // Only the first goods entry's Level decides how many stars show, so
            // CastleAddGoodsContexts must not be empty.
            var nextLevel = _beastItemContext.CastleAddGoodsContexts[0].Level;
            for (var i = 0; i < Stars.Count; i++)
            {
                Stars[i].gameObject.SetActive(i < nextLevel);
                // A star is filled only when its index is below curLevel and curLevel has reached
                // nextLevel. With curLevel 3 and nextLevel 3, stars 0 to 2 show filled. With
                // curLevel 2 and nextLevel 3, three stars show and all are empty.
                ImageFills[i].fillAmount = i >= curLevel || curLevel < nextLevel ? 0 : 1;
            }
            
            ItemContent.ClearItems();
            ItemContent.ItemCount = _beastItemContext.CastleAddGoodsContexts.Count;
            ItemContent.ForceRebuildItems();
        }

        private async UniTaskVoid OnRewardItemEnabled(ItemIcon itemIcon, int index)
        {
            // If the icon fails to open, it is left without content.
            var ret = await itemIcon.Open();
            if (!ret)
            {
                return;
            }

            var context = ItemIconContext.FromConfig(ItemIconType.Goods, _beastItemContext.CastleAddGoodsContexts[index].GoodsId);
            await itemIcon.Refresh(context);
            itemIcon.SetQuantity(_beastItemContext.CastleAddGoodsContexts[index].GoodsCount);
            // Goods whose Level is above the current level are grayed, for example a level 4 entry
            // at level 3.
            itemIcon.SetGrayed(_beastItemContext.CastleAddGoodsContexts[index].Level > _beastItemContext.Level);
        }
    }
}
