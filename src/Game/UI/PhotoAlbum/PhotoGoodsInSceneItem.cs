/*
 * Renders one goods cell of the photo album's in-scene grid from a PhotoGoodsItemData passed at
 * open. OnOpen waits for the base open, stores the data, then starts UpdateView without awaiting
 * it, so open reports success before the icon has refreshed. UpdateView reads the goods config and
 * state from PhotoAlbumModule. It then sets the arrow, basket, resource count or localized name,
 * the not-owned overlay, the icon's grayed and selected marks, the selection effect and the tag
 * sprite.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsInSceneItem.prefab")]
    public class PhotoGoodsInSceneItem : UIItem
    {
        private readonly PhotoAlbumModule _photoAlbumModule = View.GetModule<PhotoAlbumModule>();
        private PhotoGoodsItemData _data = default;
        /// <summary>
        /// Cells per row. A cell whose Index is a multiple of this starts a row and gets no arrow:
        /// Index 8 or 16 hides it, and Index 9 shows it unless the goods type is 5.
        /// </summary>
        private const int PerRawCount = 8;

        [SubView("GoodsItem/ItemIcon")] public ItemIcon ItemIcon;

        [Component("GoodsItem/ImageGoods")] public UIImage ImageGoods;

        [Component("GoodsItem/TextName")] public UIText TextName;

        [GameObject("GoodsItem/ImageArrow")] public GameObject ImageArrow;

        [GameObject("GoodsItem/ImageBasket")] public GameObject ImageBasket;

        [GameObject("GoodsItem/ImageNotHas")] public GameObject ImageNotHas;

        [Component("GoodsItem/ItemIcon")] public Animation OnceAnim;

        [GameObject("GoodsItem/Effect")] public GameObject Effect;

        [Component("GoodsItem/ImageTag")] public UIImage ImageTag;

        [GameObject("GoodsItem/Resource")] public GameObject Resource;
        [Component("GoodsItem/Resource/Icon/ImageGold")] public UIImage ImageGold;
        [Component("GoodsItem/Resource/Icon/ImageStar")] public UIImage ImageStar;
        [Component("GoodsItem/Resource/Icon/ImageDiamond")] public UIImage ImageDiamond;
        [Component("GoodsItem/Resource/Icon/ImagePower")] public UIImage ImagePower;
        [Component("GoodsItem/Resource/TextCount")] public UIText TextCount;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _data = (PhotoGoodsItemData)context;
            UpdateView().Forget();
            
            return true;
        }

        private async UniTaskVoid UpdateView()
        {

            var config = _photoAlbumModule.GetGoodInfo(_data.GoodsId).Config;
            // Config supplies the type, quantity, name and id, while State decides the grayed icon
            // (state 2) and the tag (state 0).
            var state = _photoAlbumModule.GetGoodInfo(_data.GoodsId).State;
            //奖品增加箭头
            ImageArrow.SetActive(_data.Index % PerRawCount != 0 && !(config.GoodType == 5));
            ImageBasket.SetActive(config.GoodType == 5);
            // A positive Quantity shows the count with a resource icon chosen by GoodType and
            // hides the name. Otherwise the localized config name is shown and the resource block
            // is hidden.
            if (config.Quantity > 0)
            {
                TextName.gameObject.SetActive(false);
                Resource.SetActive(true);
                TextCount.text = config.Quantity.ToString();
                // Types 9, 10, 11 and 29 map to star, gold, diamond and power. Any other type
                // leaves the four icons as they were last set.
                switch (config.GoodType)
                {
                    case 9:
                        OpenImageResource(false, false, true, false);
                        break;
                    case 10:
                        OpenImageResource(true, false, false, false);
                        break;
                    case 11:
                        OpenImageResource(false, true, false, false);
                        break;
                    case 29:
                        OpenImageResource(false, false, false, true);
                        break;
                }
            }
            else
            {
                TextName.gameObject.SetActive(true);
                Resource.SetActive(false);
                var name = config.Name;
                TextName.text = LocalizationUtils.GetLocalizedText(name);
            }

            //如果是无解的道具则全部灰色 全局唯一
            var maxIndex = _photoAlbumModule.FindGoodsMaxIndex(config.Id);
            // A maxIndex of -1 always covers the cell. Otherwise only cells more than one past it
            // are covered: with maxIndex 3, Index 4 stays clear and Index 5 is covered.
            var isGrayed = _data.Index > maxIndex + 1 || maxIndex == -1;
            ImageNotHas.SetActive(isGrayed);
            var context = ItemIconContext.FromConfig(type: ItemIconType.Goods, id: config.Id);
            if (ItemIcon != null)
            {
                // Everything below runs only after this refresh completes, so the flags and the
                // tag are applied to the refreshed icon.
                await ItemIcon.Refresh(context);
            }

            ItemIcon?.SetGrayed(state == 2);
            // The selection mark applies only to data types 2 and 3, and only on the cell flagged
            // IsLast.
            ItemIcon?.SetSelected((_data.Type is 2 or 3) && _data.IsLast);
            Effect.SetActive(_data.IsSelect);
            // The `or` belongs to the pattern, so this reads as state 0 and a goods type of 5 or
            // 6.
            var isRec = state == 0 && config.GoodType is 5 or 6;
            ImageTag.gameObject.SetActive(isRec);
            // The tag sprite is loaded even when the tag is hidden: type 5 gets CommonIcon9, and
            // every other type gets CommonIcon8.
            if (config.GoodType == 5)
            {
                var path = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon9.png";
                var sprite = this.LoadAsset<Sprite>(path);
                ImageTag.sprite = sprite;
            }
            else
            {
                const string path = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon8.png";
                var sprite = this.LoadAsset<Sprite>(path);
                ImageTag.sprite = sprite;
            }
        }

        /// <summary>
        /// All four icons are set on each call, and each call from the switch passes one true, so
        /// exactly one icon shows afterwards.
        /// </summary>
        private void OpenImageResource(bool isOpenGold, bool isOpenDiamond, bool isOpenStar, bool isOpenPower)
        {
            ImageGold.gameObject.SetActive(isOpenGold);
            ImageDiamond.gameObject.SetActive(isOpenDiamond);
            ImageStar.gameObject.SetActive(isOpenStar);
            ImagePower.gameObject.SetActive(isOpenPower);
        }
    }
}
