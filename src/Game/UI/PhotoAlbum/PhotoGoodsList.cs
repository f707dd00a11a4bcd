/*
 * Shows one titled section of the photo album as a grid of PhotoGoodsItem cells built through
 * UILayoutGroup. After OnOpen stores the PhotoContext, UpdateView sets the title, starts filling
 * the grid and resizes the section to fit its goods. SetLayoutGroup hands the grid an outer scroll
 * rect and viewport. The layout group calls ItemEnabled for each enabled index, which opens the
 * cell and passes it its goods id, index, root, type and last flag.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsList.prefab", true)]
    public class PhotoGoodsList : UIItem
    {
        private readonly PhotoAlbumModule _photoAlbumModule = View.GetModule<PhotoAlbumModule>();

        private PhotoContext _data = default;

        private const float TitleHeight = 60f;
        private const float ItemHeight = 190f;
        private const int PerLineItemsCount = 6;

        private List<int> _goodsIds = new();

        [Component("TextName")] public UIText TextName;

        [GameObject("GridScrollView")] public GameObject GridScrollView;
        [GameObject("/")] public GameObject Self;
        [GameObject("Image")] public GameObject Image;
        [SubView("GridScrollView/Viewport/Content")] public UILayoutGroup<PhotoGoodsItem> Content = null!;

        protected override void OnActivate()
        {
            base.OnActivate();
            // The callbacks are registered on activation so the layout group can notify this list
            // whenever it enables or disables a cell.
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _data = (PhotoContext)context;

            return true;
        }

        public void UpdateView()
        {
            // Without a DataConfig nothing is drawn, and the previous title and size stay.
            if (_data.DataConfig == null)
            {
                return;
            }
            TextName.text = string.IsNullOrEmpty(_data.DataConfig.Name) ? "" : LocalizationUtils.GetLocalizedText(_data.DataConfig.Name);

            InitLayoutGroup().Forget();
            // InitLayoutGroup assigns _goodsIds before its first await, so the size computed here
            // already uses the new list.
            SetListSize();
        }

        public void SetLayoutGroup(UIScrollRect scrollRect, RectTransform viewport)
        {
            Content.LayoutGroup.ScrollRect = scrollRect;
            Content.LayoutGroup.Viewport = viewport;
        }

        private async UniTaskVoid InitLayoutGroup()
        {
            _goodsIds = _photoAlbumModule.GetGoodsId(_data.DataConfig.Id);
            // Waits one frame before setting the count and rebuilding, and the token stops this if
            // the list is destroyed.
            await UniTask.DelayFrame(1, cancellationToken: GetDestroyCancellationToken());

            Content.ItemCount = _goodsIds.Count;
            Content.ForceRebuildItems(false);
        }

        private async UniTaskVoid ItemEnabled(PhotoGoodsItem item, int index)
        {
            // isLast marks the cell whose id equals GetLastId of the whole list.
            var isLast = _photoAlbumModule.GetLastId(_goodsIds) == _goodsIds[index];
            var photoGoodsItemData = new PhotoGoodsItemData
                { GoodsId = _goodsIds[index], Index = index, Root = _data.RootTransform, Type = _data.Type, IsLast = isLast };
            // The cell is opened and awaited before SetData hands it the data and triggers its
            // redraw.
            await item.Open();
            item.SetData(photoGoodsItemData);
        }

        private void ItemDisabled(PhotoGoodsItem item, int index)
        {
        }

        private void SetListSize()
        {
            // Rows are the count divided by six, rounded up. For example, 13 goods give 2 + 1 = 3
            // rows, which is 570 high, or 630 with the title.
            var haveIsOr = _goodsIds.Count % PerLineItemsCount > 0 ? 1 : 0;
            var gridSizeY = _goodsIds.Count / PerLineItemsCount + haveIsOr;
            var size = gridSizeY * ItemHeight;
            var imageSizeY = size + TitleHeight;
            GridScrollView.GetComponent<RectTransform>().sizeDelta =
                new Vector2(GridScrollView.GetComponent<RectTransform>().sizeDelta.x, size);
            Self.GetComponent<RectTransform>().sizeDelta =
                new Vector2(Self.GetComponent<RectTransform>().sizeDelta.x, imageSizeY);
            // The background image takes the section's width and the full height including the
            // title.
            Image.GetComponent<RectTransform>().sizeDelta =
                new Vector2(Self.GetComponent<RectTransform>().sizeDelta.x, imageSizeY);
        }
    }
}
