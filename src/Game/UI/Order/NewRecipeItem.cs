/*
 * Shows a single goods item as an icon with its name. OnOpen stores the goods id from the open
 * context and triggers a refresh. UpdateView then fills the shared ItemIcon from the goods config
 * and sets the name text.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine.UI;
using UIItem = Hotfix.Engine.UI.UIItem;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/NewRecipeItem.prefab")]
    public class NewRecipeItem : UIItem
    {
        private int _goodsId;
        [SubView("ItemIcon")] 
        public Common.ItemIcon.ItemIcon ItemIcon;
        [Component("TextName")]
        public vFrame.UI.UIText TextName;

       

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int, or the cast throws. It is stored before Refresh so
            // that UpdateView draws the new id.
            _goodsId = (int)context;
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        async UniTask UpdateView()
        {
            var itemDetails = ItemIconContext.FromConfig(ItemIconType.Goods, _goodsId);
            await ItemIcon.Refresh(itemDetails);
            var goodsName = GoodsUtils.GetGoodsName(_goodsId);
            TextName.text = goodsName;
        }
    }
}
