/*
 * Shows one gift in the character page's horizontal strip: after the base open finishes, the
 * PhotoGoodsItemData given as context is handed unchanged to the nested PhotoGoodsItem sub-view.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterCollectingGoods.prefab")]
    public class CharacterCollectingGoodsItem : UIItem
    {

        [SubView("PhotoGoodsItem")]
        public PhotoGoodsItem PhotoGoodsItem;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Any context that is not a PhotoGoodsItemData makes this cast throw.
            PhotoGoodsItem.SetData((PhotoGoodsItemData) context);
            return true;
        }
    }
}
