/*
 * Confirmation dialog for opening a reward box or bag, opened with the GoodsEntity to open. On
 * open it registers its open button with the guide module, then builds a preview list of reward
 * ids from the box config row whose BoxId is the entity's property 201 and feeds it to the pooled
 * horizontal layout. The list comes from the row's Show string followed by hero, crop and three
 * sub-island drop previews. The open button calls GoodsModule.OpenRewardBoxOrBag once, runs the
 * caller's callback and closes; OnClose drops every reference and unregisters the guide element.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.UI;
using static Hotfix.Common.Constant.EntityDef;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Loggers;
using vFrame.UI;
using vFrame.UI.Layout.Poolable;
using XlsxConvert.Auto.ResourcesConf;

namespace Hotfix.Game.UI.Box
{
    [Asset("Assets/Bundles/UI/UIView/Box/Prefabs/BoxOpenDialog.prefab")]
    [UIView("Dialog")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    public class BoxOpenDialog : UIPanel
    {
        /// <summary>
        /// Entity property ids: 201 holds the box config id, 208 the goods type.
        /// </summary>
        private const int ResourcesIdPropertyId = 201;
        private const int GoodsTypePropertyId = 208;

        /// <summary>
        /// Created in OnActivate and set to null in OnClose, so each open depends on OnActivate
        /// having run first.
        /// </summary>
        private List<int> _rewards;
        private GoodsEntity _boxEntity;
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        /// <summary>
        /// One-shot gate for the open button; nothing in this class sets it back to true.
        /// </summary>
        private bool _canOpen = true;
        private Action _openBoxCallBack;
        private bool _isClickClose;

        [SubView("SafeArea/ImageBG/ItemIconBox")]
        public global::Hotfix.Game.UI.Common.ItemIcon.ItemIcon ItemIconBox;

        [SubView("SafeArea/ImageBG/BoxRewardScrollView/Viewport/Content")]
        public UILayoutGroup<global::Hotfix.Game.UI.Common.ItemIcon.ItemIcon> Content;

        [Component("SafeArea/ImageBG/BoxRewardScrollView")]
        public UIScrollRect BoxScrollRect;

        [Component("SafeArea/ImageBG/BoxRewardScrollView/Viewport/Content")]
        public ContentSizeFitter ContentFitter;

        [Component("SafeArea/ImageBG/BoxRewardScrollView/Viewport/Content")]
        public Transform ContentTransform;

        [Component("SafeArea/ImageBG/ImageTitleBG/TextTitle")]
        public UIText TextTitle;

        [Component("SafeArea/ImageBG/ButtonGreen")]
        public Transform ButtonGreen;

        [Component("SafeArea/ImageBG/TextTips")]
        public UIText TextTips;

        protected override void OnActivate()
        {
            base.OnActivate();
            _rewards = new List<int>();
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            Logger.Info("OpenBoxxxxxxx OnOpen");
            await base.OnOpen(context);
            _boxEntity = context as GoodsEntity;
            RegisterGuideElement();
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var itemIconContext = ItemIconContext.FromEntity(EntityType.Goods,  _boxEntity.EntityId);
            ItemIconBox?.Refresh(itemIconContext);
            
            // Only GoodsType.RewardBox gets the box title and tips; every other goods type gets
            // the package texts.
            var goodsType = (GoodsType)_boxEntity.GetIntProperty(GoodsTypePropertyId);
            var isBox = goodsType == GoodsType.RewardBox;
            var title = isBox ? "ID_MAKE_SURE_BOX_TITLE" : "ID_MAKE_SURE_PACKAGE_TITLE";
            var tips = isBox ? "ID_MAKE_SURE_BOX" : "ID_MAKE_SURE_PACKAGE";
            TextTitle.SetLocalizeId(title);
            TextTips.SetLocalizeId(tips);
            
            // Must run before the layout steps below, which all branch on _rewards.Count.
            ParseXlsItems();
            ContentFitter.enabled = _rewards.Count >= 5;
            RefreshContentLayout();
            // The item callback is set before ItemCount so every item the rebuild enables is
            // filled by OnGoodsItemEnabled; the scroll then returns to its left end.
            Content.SetItemEnabledAction(OnGoodsItemEnabled);
            Content.ItemCount = _rewards.Count;
            Content.ForceRebuildItems(true);
            BoxScrollRect.horizontalNormalizedPosition = 0;
        }

        /// <summary>
        /// Five rewards is the threshold. With 6 the scroll rect is on, children align MiddleLeft
        /// and the pivot is (0, 0.5), so content grows rightward from the left edge; with 3 the
        /// scroll is off, alignment is MiddleCenter and the pivot (0.5, 0.5) keeps the row centred.
        /// anchoredPosition is reset afterwards so an earlier scroll offset does not carry over.
        /// </summary>
        private void RefreshContentLayout()
        {
            //多条数据滑动，少条数据不滑动
            BoxScrollRect.enabled = _rewards.Count >= 5;
            ContentFitter.enabled = true; //默认设置为true

            //少条数据时，居中显示
            ContentTransform.GetComponent<UIPoolableHorizontalLayoutGroup>().childAlignment = _rewards.Count >= 5
                ? TextAnchor.MiddleLeft
                : TextAnchor.MiddleCenter;
            // Pivot and position are only changed when the content is a RectTransform.
            if (ContentTransform is not RectTransform contentRectTransform)
            {
                return;
            }

            contentRectTransform.pivot = _rewards.Count >= 5 ? new Vector2(0, 0.5f) : new Vector2(0.5f, 0.5f);
            contentRectTransform.anchoredPosition = Vector2.zero;
        }

        /// <summary>
        /// When no config row matches, it returns before Clear, leaving _rewards as it was.
        /// Otherwise ids are appended in a fixed order: Show entries, hero drops, crop drops, then
        /// the SubIsland, SubIsland1 and SubIsland2 columns. Ids repeated across sources are kept.
        /// </summary>
        private void ParseXlsItems()
        {
            var boxId = _boxEntity.GetIntProperty(ResourcesIdPropertyId); //资源表id
            if (!GameApp.Instance().GetConfigReader().TryGetRecord<ResourcesConf_Box_Record>("BoxId",
                    boxId, out var boxConfig))
            {
                return;
            }

            _rewards.Clear();
            if (!string.IsNullOrEmpty(boxConfig.Show))
            {
                // Show is a list of ids split on '_'; "101_x_103" logs an error at "x" and stops,
                // leaving only 101 in the list.
                var items = boxConfig.Show.Split('_');
                foreach (var s in items)
                {
                    if (!int.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var id))
                    {
                        Logger.Error(LogTagDef.View, "Box Reward Show config error,BoxId：{0} Show:{1}", boxId,
                            boxConfig.Show);
                        break;
                    }

                    _rewards.Add(id);
                }
            }

            if (boxConfig.HeroReward > 0)
            {
                var characterIds =
                    DropUtils.GetCharacterShowDropIds(DropSourceType.Box, boxConfig.HeroReward);
                _rewards.AddRange(characterIds);
            }

            if (boxConfig.CropsReward > 0)
            {
                // The drop source follows the goods type: a RewardBox uses RewardBagByUsing, any
                // other type uses OpenBox.
                var cropsDropDataList = DropUtils.GetCropShowItems(
                    _boxEntity.GetIntProperty(GoodsTypePropertyId) == (int)GoodsType.RewardBox
                        ? DropSourceType.RewardBagByUsing
                        : DropSourceType.OpenBox, boxConfig.CropsReward);
                // When GoodsModule reports the crops need changing, its replacement ids are shown
                // instead of the original crop drops.
                if (_goodsModule.NeedChangeCrops(cropsDropDataList, out var changeIds))
                {
                    _rewards.AddRange(changeIds);
                }
                else
                {
                    _rewards.AddRange(cropsDropDataList);
                }
            }

            // The three sub-island columns are handled alike, each appending its preview only when
            // its id is positive.
            if (boxConfig.SubIsland > 0)
            {
                var cropsDropDataList = DropUtils.GetSubIsLandShowItems(
                    _boxEntity.GetIntProperty(GoodsTypePropertyId) == (int)GoodsType.RewardBox
                        ? DropSourceType.RewardBagByUsing
                        : DropSourceType.OpenBox, boxConfig.SubIsland);
                _rewards.AddRange(cropsDropDataList);
            }

            if (boxConfig.SubIsland1 > 0)
            {
                var cropsDropDataList = DropUtils.GetSubIsLandShowItems(
                    _boxEntity.GetIntProperty(GoodsTypePropertyId) == (int)GoodsType.RewardBox
                        ? DropSourceType.RewardBagByUsing
                        : DropSourceType.OpenBox, boxConfig.SubIsland1);
                _rewards.AddRange(cropsDropDataList);
            }

            if (boxConfig.SubIsland2 > 0)
            {
                var cropsDropDataList = DropUtils.GetSubIsLandShowItems(
                    _boxEntity.GetIntProperty(GoodsTypePropertyId) == (int)GoodsType.RewardBox
                        ? DropSourceType.RewardBagByUsing
                        : DropSourceType.OpenBox, boxConfig.SubIsland2);
                _rewards.AddRange(cropsDropDataList);
            }
        }

        /// <summary>
        /// Runs for each pooled icon the layout enables: opens it, fills it from the goods config
        /// id at the same index in _rewards, swaps in the box frame sprite and makes it clickable.
        /// </summary>
        private async UniTaskVoid OnGoodsItemEnabled(global::Hotfix.Game.UI.Common.ItemIcon.ItemIcon itemIcon, int index)
        {
            await itemIcon.Open();
            var itemIconContext = ItemIconContext.FromConfig(ItemIconType.Goods, _rewards[index]);
            await itemIcon.Refresh(itemIconContext);
            string bgPath = "Assets/Bundles/UI/UIView/Box/Textures/HomeGoodsFrame1.png";
            var sprite = LoadAsset<Sprite>(bgPath);
            itemIcon.ImageBG.sprite = sprite;
            itemIcon.SetClickEnabled(true);
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonClose" , ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent(ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await ClosePanel();
        }

        public void SetOpenBoxCallBack(Action callBack)
        {
            _openBoxCallBack = callBack; 
        }

        [ComponentEvent("SafeArea/ImageBG/ButtonGreen", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnOpenClick()
        {
            Logger.Info("OpenBoxxxxxxx Click");
            // _canOpen is cleared before opening, so repeated clicks during the close animation
            // cannot open the box again.
            if (!_canOpen)
            {
                return;
            }

            _canOpen = false;
            if (!_goodsModule.OpenRewardBoxOrBag(_boxEntity))
            {
                // A failed open for lack of space only shows a notice; the callback and the close
                // below still run.
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
            }

            _openBoxCallBack?.Invoke();
            await ClosePanel();
        }


        /// <summary>
        /// Releases the entity, callback and reward list and removes the guide registration;
        /// _rewards stays null until the next OnActivate.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            _rewards.Clear();
            _rewards = null;
            _boxEntity = null;
            _openBoxCallBack = null;
            UnRegisterGuideElement();
            return true;
        }

        private async UniTask ClosePanel()
        {
            // The flag, set before the await, makes repeated close requests return here, and a
            // destroyed GameObject skips the animation.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0);
            Recycle();
        }

        private void RegisterGuideElement()
        {
            var guideModule = GetModule<GuideModule>();
            // The key must match the one removed in UnRegisterGuideElement.
            guideModule.RegisterElement("OpenBoxButton", ButtonGreen);
        }

        private void UnRegisterGuideElement()
        {
            var guideModule = GetModule<GuideModule>();
            guideModule.UnRegisterElement("OpenBoxButton");
        }
    }
}
