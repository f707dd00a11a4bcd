/*
 * Renders one goods cell in the photo album list and handles claiming its reward. The owning list
 * opens the item and then calls SetData, which stores the data and starts UpdateView without
 * awaiting it. UpdateView sets the arrow, basket, count or name, overlay and tag like the in-scene
 * cell, and for state 1 it shows a PhotoAlbumAnim under AnimArea instead of refreshing the icon. A
 * click broadcasts HandBookGoodsClick with the goods id to every listening item. Only the matching
 * item in state 1 sets state 0, plays effects, grants gold and redraws, and OnClose recycles the
 * effect.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using Hotfix.Game.Modules.Player;

namespace Hotfix.Game.UI.PhotoAlbum
{
    [Asset("Assets/Bundles/UI/UIView/PhotoAlbum/Prefabs/PhotoGoodsItem")]
    public class PhotoGoodsItem : UIItem
    {
        private readonly PhotoAlbumModule _photoAlbumModule = View.GetModule<PhotoAlbumModule>();
        private PhotoGoodsItemData _data = default;
        /// <summary>
        /// Cells per row outside character lists, where Index 0, 6, 12 and so on start a row and
        /// hide the arrow. Character lists hide the arrow only at Index 0.
        /// </summary>
        private const int Count = 6;
        /// <summary>
        /// This is set on a successful claim and never cleared here, so every later UpdateView of
        /// this instance replays OnceAnim.
        /// </summary>
        private bool _isOpenOnceAnim;
        /// <summary>
        /// Created the first time UpdateView sees state 1, reused afterwards, and recycled and
        /// cleared in OnClose.
        /// </summary>
        private PhotoAlbumAnim? _effect;

        [SubView("ItemIcon")] public ItemIcon ItemIcon;

        [Component("ImageGoods")] public UIImage ImageGoods;

        [Component("TextName")] public UIText TextName;

        [GameObject("ImageArrow")] public GameObject ImageArrow;

        [GameObject("ImageBasket")] public GameObject ImageBasket;

        [GameObject("ImageNotHas")] public GameObject ImageNotHas;

        [Component("ItemIcon/ImageBG")] public UIButton ImageBg;

        [GameObject("AnimArea")] public GameObject AnimArea;

        [Component("ItemIcon")] public Animation OnceAnim;

        [Component("ImageTag")] public UIImage ImageTag;

        [GameObject("Resource")] public GameObject Resource;
        [Component("Resource/Icon/ImageGold")] public UIImage ImageGold;
        [Component("Resource/Icon/ImageStar")] public UIImage ImageStar;
        [Component("Resource/Icon/ImageDiamond")] public UIImage ImageDiamond;
        [Component("Resource/Icon/ImagePower")] public UIImage ImagePower;
        [Component("Resource/TextCount")] public UIText TextCount;

        /// <summary>
        /// The context must be a PhotoGoodsItemData. The redraw is not awaited, so this returns
        /// before the icon and tag are updated.
        /// </summary>
        public void SetData(object context)
        {
            _data = (PhotoGoodsItemData)context;
            UpdateView().Forget();
        }

        private async UniTaskVoid UpdateView()
        {
            var config = _photoAlbumModule.GetGoodInfo(_data.GoodsId).Config;
            var goodsInfo = _photoAlbumModule.GetGoodInfo(_data.GoodsId);
            var state = goodsInfo.State;
            //奖品增加箭头
            if (_data.IsCharacter)
            {
                ImageArrow.SetActive(_data.Index != 0 && !(goodsInfo.Config.GoodType == 5));
            }
            else
            {
                ImageArrow.SetActive(_data.Index % Count != 0 && !(goodsInfo.Config.GoodType == 5));
            }

            ImageBasket.SetActive(goodsInfo.Config.GoodType == 5);
            if (config.Quantity > 0)
            {
                TextName.gameObject.SetActive(false);
                Resource.SetActive(true);
                TextCount.text = config.Quantity.ToString();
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
            var isGrayed = _data.Index > maxIndex + 1 || maxIndex == -1;
            ImageNotHas.SetActive(isGrayed);
            // State 1 shows the reward animation instead of refreshing the icon, and a click in
            // this state performs the claim.
            var isShowRec = state == 1;
            if (isShowRec && _effect == null)
            {
                // The effect is parented to AnimArea, and it is stored only once creation
                // completes.
                var effect = await CreateSubView<PhotoAlbumAnim>(AnimArea.transform);
                _effect = effect;
            }

            // When the state is not 1, an existing effect is hidden but kept for reuse.
            if (_effect != null && isShowRec)
            {
                _effect.SetAnimActive(true);
                _effect.ChangeAnim("TuJianJiangLi1");
                _effect.SetEffect(true);
            }
            else if (_effect != null && isShowRec == false)
            {
                _effect.SetAnimActive(false);
            }

            if (_isOpenOnceAnim)
            {
                AnimationUtils.Play(OnceAnim.transform);
            }

            // In state 1 the icon is not refreshed here; the claim handler refreshes it after the
            // claim animation.
            if (isShowRec == false)
            {
                var context = ItemIconContext.FromConfig(type: ItemIconType.Goods, id: config.Id);
                if (ItemIcon != null)
                {
                    await ItemIcon.Refresh(context);
                }
            }

            ItemIcon?.SetGrayed(state == 2);
            // Here only data type 1 marks the IsLast cell as selected, unlike types 2 and 3 in the
            // in-scene cell.
            ItemIcon?.SetSelected(_data.Type == 1 && _data.IsLast);
            var isRec = state == 0 && goodsInfo.Config.GoodType is 5 or 6;
            ImageTag.gameObject.SetActive(isRec);
            if (goodsInfo.Config.GoodType == 5)
            {
                const string path = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon9.png";
                // The tag sprite is loaded asynchronously here, so it is set only after the awaits
                // above have finished.
                var sprite = await LoadAssetAsync<Sprite>(path);
                ImageTag.sprite = sprite;
            }
            else
            {
                const string path = "Assets/Bundles/UI/UIView/PhotoAlbum/Textures/CommonIcon8.png";
                var sprite = await LoadAssetAsync<Sprite>(path);
                ImageTag.sprite = sprite;
            }
        }

        private void OpenImageResource(bool isOpenGold, bool isOpenDiamond, bool isOpenStar, bool isOpenPower)
        {
            ImageGold.gameObject.SetActive(isOpenGold);
            ImageDiamond.gameObject.SetActive(isOpenDiamond);
            ImageStar.gameObject.SetActive(isOpenStar);
            ImagePower.gameObject.SetActive(isOpenPower);
        }

        /// <summary>
        /// Recycles the effect and clears the reference, so the next UpdateView on a reused item
        /// creates a fresh one.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            if (_effect != null)
            {
                _effect.Recycle();
            }

            _effect = null;
            return true;
        }

        [ComponentEvent("ItemIcon/ImageBG", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnButtonClick()
        {
            // The event reaches every listening PhotoGoodsItem, and each one compares the id in
            // OnGoodsClick.
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.HandBookGoodsClick, _data.GoodsId);
        }

        /// <summary>
        /// Runs in every item for each click. ImageBg is disabled during the handler, and only the
        /// clicked item in state 1 claims.
        /// </summary>
        [Event(EventIdDef.HandBookGoodsClick)]
        public async UniTaskVoid OnGoodsClick(IEvent e)
        {
            var goodsId = (int)e.GetContext();
            ImageBg.enabled = false;
            if (_photoAlbumModule.GetGoodInfo(_data.GoodsId).State == 1 && goodsId == _data.GoodsId)
            {
                _isOpenOnceAnim = true;
                // State is set to 0 before any await, so a second click event arriving during the
                // delay fails the state check and cannot claim twice.
                _photoAlbumModule.SetState(_data.GoodsId, 0);
                // Only reached in state 1, but the effect may still be loading or not yet created
                // by UpdateView.
                _effect?.ChangeAnim("TuJianJiangLi2");
                _effect?.SetEffect(false);
                //弹出层动画
                var c = new UIPlayEffectEventContext(Transform, 500)
                {
                    ResourcesContexts = { new ResourcesContext(ResourceType.Gold, 6) }
                };
                // Starts the reward effect from this item's transform before the gold is added.
                Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.UIPlayEffect, c);
                // The gold amount comes from GetAwardCount for this goods, separately from the
                // resource count in the effect context.
                View.GetModule<PlayerModule>().AddPlayerResources(ResourceType.Gold, _photoAlbumModule.GetAwardCount(_data.GoodsId), 1400);

                // The 700 ms wait lets the claim animation play, and the token cancels the wait if
                // the item is destroyed.
                await UniTask.Delay(700, cancellationToken: GetDestroyCancellationToken());
                // A close during the wait clears _effect, and in that case the redraw below is
                // skipped.
                if (GameObject != null && _effect != null)
                {
                    _effect.SetAnimActive(false);
                    _effect.SetEffect(false, false);
                    ImageGoods.gameObject.SetActive(false);
                    var context = ItemIconContext.FromConfig(type: ItemIconType.Goods,
                        id: _photoAlbumModule.GetGoodInfo(_data.GoodsId).Config.Id);
                    if (ItemIcon != null)
                    {
                        await ItemIcon.Refresh(context);
                    }

                    // State is now 0, so UpdateView hides the effect, refreshes the icon and, with
                    // _isOpenOnceAnim set, plays OnceAnim.
                    UpdateView().Forget();
                    // For data type 0, CharacterClick is sent with -1 when IsGoodsListRecv returns
                    // true for this goods.
                    if (_data.Type == 0 && _photoAlbumModule.IsGoodsListRecv(_data.GoodsId))
                    {
                        Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CharacterClick, -1);
                    }
                }
            }

            // Every item that received the event reaches this line, whether its id matched or not.
            ImageBg.enabled = true;
        }
    }
}
