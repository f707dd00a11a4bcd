/*
 * Drives the character page of the photo album, which has a vertical grid of characters (six per
 * row) and an info panel for the selected one. OnOpen stores the PhotoContext and resets the
 * selection to the first entry. UpdateView then redraws the panel and rebuilds the grid. Every
 * value shown comes from PhotoAlbumModule for the selected entry of _items.DataList, and the
 * panel's look switches on that character's state. A click arrives as a CharacterClick event
 * carrying an index, and RefreshPage steps the selection through the entries returned by
 * GetHasRewardId.
 */
using UnityEngine;
using vFrame.UI;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.UILayoutGroup;
using vFrame.Core.Events;
using XlsxConvert.Auto.HandbookConf;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/CharacterCollection.prefab")]
    public class CharacterCollectionList : UIItem
    {
        //常量
        private const int PerLineItemsCount = 6;

        /// <summary>
        /// Material put on the portrait whenever the character is not in the Normal state;
        /// NormalMaterial is used otherwise.
        /// </summary>
        private const string UnLockMaterial = "Assets/Bundles/UI/UIView/PhotoAlbum/Materials/UnlockMaterial.mat";
        private const string NormalMaterial = "Assets/Bundles/UI/UIView/PhotoAlbum/Materials/Normal.mat";

        //UI控件
        [Component("CharacterInfo/TextName")] public UIText TextName;

        [GameObject("CharacterInfo/ScrollInfo/Viewport/Content")]
        public UnityEngine.GameObject TextInfo;

        [GameObject("CharacterInfo/ImageMask/ImageQuestion")]
        public UnityEngine.GameObject ImageQuestion;

        [SubView("CharacterInfo/HorizontalScrollView/Viewport/Content")]
        public UILayoutGroup<CharacterCollectingGoodsItem> Content;

        [Component("CharacterInfo/HorizontalScrollView")]
        public UIScrollRect HorizontalScrollView;

        [SubView("CharacterScrollView/Viewport/Content")]
        public UILayoutGroup<CharacterItem> CharacterContent;

        [Component("CharacterScrollView")] public UIScrollRect CharacterScrollView;

        [Component("CharacterInfo/ImageMask/ImageCharacter")]
        public UIImage ImageCharacter;

        //变量区
        private readonly PhotoAlbumModule _photoAlbumModule = Hotfix.Engine.Views.View.GetModule<PhotoAlbumModule>();
        /// <summary>
        /// Context from OnOpen; both the grid and the info panel index into its DataList.
        /// </summary>
        private PhotoContext _items;
        /// <summary>
        /// Index into _items.DataList of the character shown in the panel and highlighted in the
        /// grid.
        /// </summary>
        private int _selected = 0;
        private int _maxIndex;
        /// <summary>
        /// Starts at -1 so the first RefreshPage call lands on position 0 of the reward list.
        /// </summary>
        private int _clickTabCount = -1;

        protected override void OnActivate()
        {
            // The goods strip's callbacks are registered once here; the character grid's are set
            // again on each rebuild in InitCharacterLayoutGroup.
            Content.SetItemEnabledAction(ItemEnabled);
            Content.SetItemDisabledAction(ItemDisabled);
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The context must be a PhotoContext, and every open goes back to the first character.
            _items = (PhotoContext) context;
            _selected = 0;
            return true;
        }

        //更新界面
        public void UpdateView()
        {
            // UpdateInfo runs synchronously up to its one-frame delay, so the panel is filled
            // before the grid rebuild; only the strip's scroll position is set a frame later.
            UpdateInfo().Forget();
            InitCharacterLayoutGroup();
        }

        /// <summary>
        /// Moves the selection to the next entry from GetHasRewardId, wrapping around, and scrolls
        /// the grid toward it; the panel is not redrawn here.
        /// </summary>
        public void RefreshPage()
        {
            // The counter advances even when the list turns out to be empty.
            _clickTabCount++;
            List<int> goodsIdHasQuestion = _photoAlbumModule.GetHasRewardId(_items.DataList);
            if (goodsIdHasQuestion.Count <= 0)
            {
                return;
            }

            // Wraps past the end: with three ids, successive calls pick 0, 1, 2, then 0 again.
            _clickTabCount = _clickTabCount >= goodsIdHasQuestion.Count ? 0 : _clickTabCount;
            int index = _photoAlbumModule.GetGoodsIndexInPath(goodsIdHasQuestion[_clickTabCount], _items.DataList);
            _selected = index;
            int indexMaX = index + 1;
            // Rounds index + 1 down to a multiple of PerLineItemsCount: index 8 gives 9, 9 % 6 is
            // 3, so the result is 6.
            indexMaX = (indexMaX % PerLineItemsCount) > 0 ? indexMaX - indexMaX % PerLineItemsCount : indexMaX;
            // Fraction of the list before the target row: 6 out of 24 entries gives 0.25.
            var value = (float) indexMaX / _items.DataList.Count;
            // Unity scroll positions run from 1 at the top to 0 at the bottom, so 0.25 becomes
            // 0.75.
            CharacterScrollView.verticalNormalizedPosition = (1 - value);
        }

        //更新图鉴收集物体的数据
        private async UniTaskVoid UpdateInfo()
        {
            // The last id of this entry's goods list chooses both the name shown in the Normal
            // state and the portrait sprite.
            List<int> goodsList = _photoAlbumModule.GetGoodsList(_items.DataList[_selected]);
            var id = _photoAlbumModule.GetLastId(goodsList);
            int characterState = _photoAlbumModule.GetCharacterState(_items.DataList[_selected]);
            // Every state other than Normal shows a generic localized title in place of the real
            // name.
            if ((int) PhotoDef.CharacterState.Normal != characterState)
            {
                TextName.SetLocalizeId("ID_HANDBOOK_TITLE_NAME");
            }
            else
            {
                GoodsInfo goodsInfo = _photoAlbumModule.GetGoodInfo(id);
                TextName.text = LocalizationUtils.GetLocalizedText(goodsInfo.Config.Name);
            }
            // True for every state other than Normal, None included, and selects the unlock
            // material below.
            bool isChangeMask = characterState != (int) PhotoDef.CharacterState.Normal;
            string assetSign = _photoAlbumModule.GetNpcAnimationPath(id);
            Sprite sprite = LoadAsset<Sprite>(assetSign);
            ImageCharacter.sprite = sprite;
            string path = isChangeMask ? UnLockMaterial : NormalMaterial;
            var mat = LoadAsset<Material>(path);
            ImageCharacter.material = mat;
            // HasQuestion swaps the portrait for the question image; every other state shows the
            // portrait.
            ImageQuestion.SetActive(characterState == (int) PhotoDef.CharacterState.HasQuestion);
            ImageCharacter.gameObject.SetActive((characterState != (int) PhotoDef.CharacterState.HasQuestion));
            // None hides the description; Normal shows the handbook record's text, and the
            // remaining states show a generic introduction.
            if ((int) PhotoDef.CharacterState.None == characterState)
            {
                TextInfo.SetActive(false);
            }
            else
            {
                TextInfo.SetActive(true);
                if ((int) PhotoDef.CharacterState.Normal == characterState)
                {
                    // An empty Describe leaves the text blank rather than looking up an empty key.
                    HandbookConf_Handbook_Record handbookConfHandbookRecord =
                        _photoAlbumModule.GetHandBookInfo(_items.DataList[_selected]);
                    ((UnityEngine.UI.Text)TextInfo.GetComponent<UIText>()).text = string.IsNullOrEmpty(handbookConfHandbookRecord.Describe) ? "" : LocalizationUtils.GetLocalizedText(handbookConfHandbookRecord.Describe);
                }
                else
                {
                    TextInfo.GetComponent<UIText>().SetLocalizeId("ID_HANDBOOK_CHARACTER_INTRODUCE");
                }
            }

            // 仅收集物图鉴显示礼物rect
            var show = (int) PhotoDef.CharacterState.None == characterState;
            // The gift strip is visible only in the None state.
            HorizontalScrollView.gameObject.SetActive(show);
            if (show)
            {
                InitLayoutGroup();
                // allGoods receives the strip's total item count; a result of -1 skips the scroll.
                var count = _photoAlbumModule.GetLastRewardIndex(_items.DataList[_selected], out int allGoods);
                if (count != -1)
                {
                    // Waits one frame so the rebuilt strip is laid out before its position is set;
                    // the token ends the wait if this view is destroyed.
                    await UniTask.DelayFrame(1, cancellationToken: GetDestroyCancellationToken());
                    // With count 2 and 8 goods the position becomes 3 / 8 = 0.375.
                    HorizontalScrollView.horizontalNormalizedPosition = (float)(count + 1) / allGoods;
                }
            }
        }

        //初始化礼物显示界面
        private void InitLayoutGroup()
        {
            // Sizes the strip to the selected character's goods; the rebuild then opens items
            // through ItemEnabled.
            Content.ItemCount = _photoAlbumModule.GetGoodsList(_items.DataList[_selected]).Count;
            Content.ForceRebuildItems(false);
        }

        //礼物collectingGoodsItem创建处理
        private async UniTaskVoid ItemEnabled(CharacterCollectingGoodsItem characterCollectingGoodsItem, int index)
        {
            // The goods id is found by the item's index in the selected character's list, which
            // matches the ItemCount set in InitLayoutGroup.
            var data = new PhotoGoodsItemData
            {
                GoodsId = _photoAlbumModule.GetGoodsList(_items.DataList[_selected])[index],
                Index = index,
                Root = _items.RootTransform,
                IsCharacter = true
            };
            // Open passes the data to CharacterCollectingGoodsItem, which hands it on to its
            // PhotoGoodsItem.
            await characterCollectingGoodsItem.Open(data);
        }

        //礼物collectingGoodsItem销毁处理
        private void ItemDisabled(CharacterCollectingGoodsItem characterCollectingGoodsItem, int index)
        {
        }

        //初始化列表
        private void InitCharacterLayoutGroup()
        {
            _maxIndex = _photoAlbumModule.CheckCharacterHasQuestion(_items.DataList);
            CharacterContent.SetItemEnabledAction(ItemCharacterEnabled);
            CharacterContent.SetItemDisabledAction(ItemCharacterDisabled);
            // One grid cell per DataList entry; the grid is rebuilt on every UpdateView, so the
            // highlight follows _selected.
            CharacterContent.ItemCount = _items.DataList.Count;
            CharacterContent.ForceRebuildItems(false);
        }

        //CharacterItem创建重定义id处理
        private async UniTaskVoid ItemCharacterEnabled(CharacterItem characterItem, int index)
        {
            // Each cell shows the last goods id of its own entry and is flagged when that entry is
            // in the HasQuestion state.
            List<int> goodsList = _photoAlbumModule.GetGoodsId(_items.DataList[index]);
            int goodId = _photoAlbumModule.GetLastId(goodsList);
            bool isFullCharacter = true;
            isFullCharacter = (int) PhotoDef.CharacterState.HasQuestion ==
                              _photoAlbumModule.GetCharacterState(_items.DataList[index]);
            // Only the cell whose index equals _selected is opened as selected.
            var photoGoodsItemData = new PhotoGoodsItemData
            {
                GoodsId = goodId,
                Index = index,
                IsHasQuestion = isFullCharacter,
                IsSelect = (index == _selected) ? true : false,
            };
            await characterItem.Open(photoGoodsItemData);
        }

        //CharacterItem销毁
        private static void ItemCharacterDisabled(CharacterItem characterItem, int index)
        {
        }

        //更新当前点击的CharacterItem高亮
        [Event(EventIdDef.CharacterClick)] //EventBinding
        public void OnCharacterItemClick(IEvent e)
        {
            //更新当前选中状态
            int index = (int) e.GetContext();
            // An index of -1 keeps the current selection; in either case the panel and grid are
            // redrawn.
            if (index == -1)
            {
                _selected = _selected;
            }
            else
            {
                _selected = index;
            }

            UpdateView();
        }
    }
}
