/*
 * List item that shows one level reward from a CastleAddGoodsContext: the goods icon with its
 * count as quantity text, plus a "+N" label for the added amount. OnOpen stores the context and
 * refreshes; UpdateView builds the icon context from the goods id and awaits the icon refresh
 * before setting the texts.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.UI.Behaviours;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleRewardShowItem.prefab", false)]
    public class CastleRewardShowItem : UIItem
    {
        /// <summary>
        /// Reward entry for this item, set from the open context; every refresh reads it.
        /// </summary>
        private CastleAddGoodsContext _castleAddGoodsContext;
        


        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;
        
        [Component("TextAdd")]
        public UIText TextAdd;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _castleAddGoodsContext = context as CastleAddGoodsContext;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            var iconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _castleAddGoodsContext.GoodsId, 0);
            await ItemIcon.Refresh(iconContext);
            TextAdd.text = "+"+ _castleAddGoodsContext.AddGoodsCount.ToString();
            
            // The "+N" label is hidden when the added count is zero or less; for example, 0 shows
            // only the icon and its quantity.
            TextAdd.transform.gameObject.SetActive(_castleAddGoodsContext.AddGoodsCount > 0);
            ItemIcon.SetQuantityString(_castleAddGoodsContext.GoodsCount.ToString());
            
        }
    }
}
