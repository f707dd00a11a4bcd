/*
 * Shows one goods entry as an icon plus the castle experience it grants. The goods id arrives as
 * the open context, and each refresh reloads both the icon and the number from that id's goods
 * config.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Shop;
using vFrame.UI;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/CastleAddExpItem.prefab")]
    public class CastleAddExpItem : UIItem
    {
        private int _goodsId;

        [SubView("ItemIcon")]
        public global::Hotfix.Game.UI.Common.ItemIcon.ItemIcon ItemIcon;

        [Component("TextNum")] 
        public UIText TextNum;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a boxed int goods id; a context of any other type makes this
            // unboxing cast throw.
            _goodsId = (int) context;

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
            var goodsConf = GoodsUtils.GetGoodsConfig(_goodsId);
            // If the id has no goods config, the icon and the number keep whatever an earlier
            // refresh left in them.
            if(goodsConf == null)
                return;
            var context = ItemIconContext.FromConfig(ItemIconType.Goods, _goodsId);
            await ItemIcon.Refresh(context);
            TextNum.text = goodsConf.CastleExp.ToString();
        }
    }
}
