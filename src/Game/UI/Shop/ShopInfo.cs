/*
 * Builds the treasure box content preview. TreasureBoxSpecialTipPanel reads a box's config record
 * and gathers every goods id it can show, whether listed outright or taken from hero, crop and
 * sub-island drop sets. It groups these ids by photo album type, sorts the types, and creates one
 * ItemsContent row per type in a layout group. Each row shows an album icon, a title and an icon
 * grid of its goods. A tip button on a row raises ShowSpecialTipPanelTip, which the panel handles
 * by toggling one shared Tip object at that position. Drag state tracked from the scroll view lets
 * manual scrolling hide that tip.
 */
using System.Collections.Generic;
using System.Globalization;
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Core.Base.Event;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.PhotoAlbum;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.EventSystems;
using vFrame.Core.Events;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using vFrame.UI;
using XlsxConvert.Auto.HandbookConf;
using XlsxConvert.Auto.ResourcesConf;
using static Hotfix.Common.Constant.ViewDef;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Shop
{
    /// <summary>
    /// One row of the box preview for a single album type, opened with that type as its context and
    /// then given its goods ids through SetGoodsIds.
    /// </summary>
    [
        Asset("Assets/Bundles/UI/UIView/Shop/Prefabs/ShopInfo.prefab"),
    ]
    public class ItemsContent : UIItem
    {
        [SubView("Scroll View/Viewport/ObjectGroup")]
        public UILayoutGroup<ItemIcon> IconLayout;

        [Component("Icon/Image")]
        public UIImage ImageIcon;
        [Component("Title")]
        public UIText Title;

        [GameObject("Tip")]
        public GameObject Tip;
        
        private List<int> _rewards;
        
        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a boxed PhotoAlbumType, which is what
            // TreasureBoxSpecialTipPanel.ItemEnabled passes in.
            var photoAlbumType = (PhotoAlbumModule.PhotoAlbumType)context;
            ImageIcon.sprite = this.LoadAsset<Sprite>(PathDef.AlbumIconDic[photoAlbumType]);
            // The title is set only when a HandbookConf_Scene_Record matches the album type;
            // otherwise it keeps its previous text.
            if (Singleton<GameApp>.Instance().GetConfigReader().TryGetRecord("Type", (int)photoAlbumType, out HandbookConf_Scene_Record record))
            {
                Title.text = LocalizationUtils.GetLocalizedText(record.Name);
            }
            return base.OnOpen(context);
        }

        /// <summary>
        /// Stores the caller's list itself rather than a copy, so ItemEnabled reads from the list
        /// that the panel's dictionary holds.
        /// </summary>
        public void SetGoodsIds(List<int> goodsIds)
        {
            _rewards = goodsIds;
            InitLayoutGroup();
        }
        
        private void InitLayoutGroup()
        {
            IconLayout.SetItemEnabledAction(ItemEnabled);
            IconLayout.ItemCount = _rewards.Count;
            IconLayout.ForceRebuildItems();
        }

        /// <summary>
        /// Each icon is opened before it is refreshed with the goods at its index, since Refresh is
        /// awaited only after Open completes.
        /// </summary>
        private async UniTaskVoid ItemEnabled(ItemIcon itemIcon, int index)
        {
            await itemIcon.Open();
            ItemIconContext context = ItemIconContext.FromConfig(ItemIconType.Goods, _rewards[index]);
            await itemIcon.Refresh(context);
        }
        
        [ComponentEvent("Tip", ViewEventType.ButtonClick, soundId: SoundIdDef.UIOpen2)]
        public void OnBtnTipClick()
        {
            // Sends this row's Tip world position, which TreasureBoxSpecialTipPanel.ShowTipInfo
            // unboxes as a Vector3.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowSpecialTipPanelTip, Tip.transform.position);
        }
    }
    
    [Asset("Assets/Bundles/UI/UICommon/Shop/Prefabs/TreasureBoxSpecialTipPanel.prefab")]
    public class TreasureBoxSpecialTipPanel : UIItem
    {
        /// <summary>
        /// Added to the tip position so the shared Tip appears half a world unit above the button
        /// that was clicked.
        /// </summary>
        private readonly Vector3 _offsetPos = new Vector3(0,0.5f,0);
        
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly PhotoAlbumModule _albumModule = GetModule<PhotoAlbumModule>();
        private readonly IConfigReader _configReader = Singleton<GameApp>.Instance().GetConfigReader();
        
        /// <summary>
        /// Lists album types in the order rows are shown and always holds exactly the keys of
        /// _goodsDic, because a type is added here only at the moment its key first enters the
        /// dictionary.
        /// </summary>
        private readonly List<PhotoAlbumModule.PhotoAlbumType> _albumTypes = new List<PhotoAlbumModule.PhotoAlbumType>();
        private readonly Dictionary<PhotoAlbumModule.PhotoAlbumType, List<int>> _goodsDic = new Dictionary<PhotoAlbumModule.PhotoAlbumType, List<int>>();

        [Component("SafeArea/ImageBG/Title/Text")]
        public UIText Title;

        [GameObject("SafeArea/ImageBG/Tip")]
        public GameObject Tip;

        [SubView("SafeArea/ImageBG/Content/Scroll View/Viewport/ObjectGroup")]
        public UILayoutGroup<ItemsContent> ItemsContentLayout;

        [Component("SafeArea/ImageBG/Content/Scroll View")]
        public DragEventDispatcher DragEventDispatcher;

        [Component("/")]
        public Animation Ani;

        /// <summary>
        /// Flipped on both drag begin and drag end, so it is true only between the two during a
        /// drag.
        /// </summary>
        private bool _isTouch = false;
        
        /// <summary>
        /// One flag for the single Tip shared by every row, so a click on any row's tip button
        /// toggles the same window.
        /// </summary>
        private bool _tipIsOpen = false;

        protected override UniTask<bool> OnOpen(object context)
        {
            // Listeners are added here and removed in OnClose, so reopening the panel does not
            // stack a second pair.
            DragEventDispatcher.onBeginDragEvent.AddListener(OnDragChange);
            DragEventDispatcher.onEndDragEvent.AddListener(OnDragChange);
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            DragEventDispatcher.onBeginDragEvent.RemoveListener(OnDragChange);
            DragEventDispatcher.onEndDragEvent.RemoveListener(OnDragChange);
            return base.OnClose();
        }

        private void OnDragChange(PointerEventData data)
        {
            _isTouch = !_isTouch;
        }

        public void InitInfo(int boxId)
        {
            var boxName = GoodsUtils.GetGoodsName(boxId);
            InitInfo(boxName, boxId);
        }

        /// <summary>
        /// Clears both collections first, so each call rebuilds the preview for the given box
        /// alone, with the tip hidden.
        /// </summary>
        public void InitInfo(string name,int boxId)
        {
            Title.text = name;
            Tip.SetActive(false);
            _albumTypes.Clear();
            _goodsDic.Clear();
            
            ResourcesConf_Box_Record boxConf = _configReader.GetRecord<ResourcesConf_Box_Record>("BoxId", boxId);
            
            if (!string.IsNullOrEmpty(boxConf.Show))
            {
                // Show holds goods ids joined by underscores, for example "101_205" gives ids 101
                // and 205.
                string[] goodsIds = boxConf.Show.Split('_');
                foreach (string id in goodsIds)
                {
                    // A segment that fails to parse, such as the empty one left by a trailing
                    // underscore, logs an error and ends the loop, while ids parsed before it stay
                    // in the preview.
                    if (!int.TryParse(id, NumberStyles.Float, CultureInfo.InvariantCulture, out int goodsId))
                    {
                        Logger.Error(LogTagDef.View,
                            "Shop Box Reward Show config error,RewardItemId：{0} Show:{1}",boxId,boxConf.Show);
                        break;
                    }
                    
                    // The id may be replaced by a substitute before its album type is chosen, so
                    // the substitute is the one grouped and shown.
                    if (_goodsModule.NeedChangeIdByCrop(goodsId, out int viceId))
                    {
                        goodsId = viceId;
                    }
                    PhotoAlbumModule.PhotoAlbumType type = _albumModule.GetAlbumType(goodsId);
                    AddGoodsIdByAlbumType(type, goodsId);
                }
            }
            
            // The box's goods type picks the drop source passed to every DropUtils query below.
            var dropType = GoodsUtils.GetGoodsType(boxConf.BoxId) == GoodsTypeDef.TreasureBox 
                ? DropSourceType.OpenBox
                : DropSourceType.OpenChest;
            if (boxConf.HeroReward > 0)
            {
                List<int> goodsIds = DropUtils.GetCharacterShowDropIds(dropType,boxConf.HeroReward);
                // Hero drops always go under the Npc album type, creating the list and registering
                // the type if it is missing.
                if (!_goodsDic.TryGetValue(PhotoAlbumModule.PhotoAlbumType.Npc, out List<int> list))
                {
                    list = new List<int>();
                    _goodsDic.Add(PhotoAlbumModule.PhotoAlbumType.Npc,list);
                    _albumTypes.Add(PhotoAlbumModule.PhotoAlbumType.Npc);
                }
                // AddRange appends these ids as they are, so duplicates stay here, unlike ids that
                // pass through AddGoodsIdByAlbumType.
                list.AddRange(goodsIds);
            }
            
            if (boxConf.CropsReward > 0)
            {
                List<int> goodsIds =  DropUtils.GetCropShowItems(dropType, boxConf.CropsReward);
                // The crop ids may be swapped as a whole list before they are added under Crops.
                if (_goodsModule.NeedChangeCrops(goodsIds, out var newGoodsIds))
                {
                    goodsIds = newGoodsIds;
                }
                foreach (var goodsId in goodsIds)
                {
                    AddGoodsIdByAlbumType(PhotoAlbumModule.PhotoAlbumType.Crops, goodsId);
                }
            }
            
            // The three sub-island fields each fill their own album type, common, general and
            // precious, from the same drop lookup.
            if (boxConf.SubIsland > 0)
            {
                var items = DropUtils.GetSubIsLandShowItems(dropType, boxConf.SubIsland);
                foreach (var goodsId in items)
                {
                    AddGoodsIdByAlbumType(PhotoAlbumModule.PhotoAlbumType.ViceIslandCommon, goodsId);
                }
            }
            
            if (boxConf.SubIsland1 > 0)
            {
                var items = DropUtils.GetSubIsLandShowItems(dropType, boxConf.SubIsland1);
                foreach (var goodsId in items)
                {
                    AddGoodsIdByAlbumType(PhotoAlbumModule.PhotoAlbumType.ViceIslandGeneral, goodsId);
                }
            }
            
            if (boxConf.SubIsland2 > 0)
            {
                var items = DropUtils.GetSubIsLandShowItems(dropType, boxConf.SubIsland2);
                foreach (var goodsId in items)
                {
                    AddGoodsIdByAlbumType(PhotoAlbumModule.PhotoAlbumType.ViceIslandPrecious, goodsId);
                }
            }
            
            // Enum values sort by their underlying number, so rows appear in album type order no
            // matter which reward added them first.
            _albumTypes.Sort();
            
            InitLayoutGroup();
        }

        /// <summary>
        /// Adds an id under an album type and skips it if already there, so adding 7 twice under
        /// Crops leaves one 7.
        /// </summary>
        private void AddGoodsIdByAlbumType(PhotoAlbumModule.PhotoAlbumType albumType,int goodsId)
        {
            if (!_goodsDic.TryGetValue(albumType, out List<int> goodsIds))
            {
                goodsIds = new List<int>
                {
                    goodsId
                };
                _goodsDic.Add(albumType,goodsIds);
                _albumTypes.Add(albumType);
                return;
            }

            if (goodsIds.Contains(goodsId))
            {
                return;
            }
            
            goodsIds.Add(goodsId);
        }

        /// <summary>
        /// The item count follows _albumTypes, so there is one ItemsContent row per distinct album
        /// type gathered.
        /// </summary>
        private void InitLayoutGroup()
        {
            ItemsContentLayout.SetItemEnabledAction(ItemEnabled);
            ItemsContentLayout.ItemCount = _albumTypes.Count;
            ItemsContentLayout.ForceRebuildItems();
        }

        private async UniTaskVoid ItemEnabled(ItemsContent item, int index)
        {
            var albumType = _albumTypes[index];
            // The row is opened with its album type first and then given that type's goods list
            // from the dictionary.
            await item.Open(_albumTypes[index]);
            item.SetGoodsIds(_goodsDic[albumType]);
        }

        public async UniTaskVoid HideSelf()
        {
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            SetVisible(false);
            // CloseSpecialTipPanel is dispatched only after the hide animation ends and the panel
            // is invisible.
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseSpecialTipPanel);
        }

        private void CloseSelf()
        {
            HideSelf().Forget();
        }

        #region ButtonEvents

        /// <summary>
        /// Bound to both the root and the close button, so a click on either one closes the panel.
        /// </summary>
        [ComponentEvent("/", ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonCloseBG/ButtonClose", ViewEventType.ButtonClick,
            soundId: SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf();
        }

        [Event(EventIdDef.ShowSpecialTipPanelTip)]
        public void ShowTipInfo(IEvent e)
        {
            Vector3 pos = (Vector3)e.GetContext();
            SetInfoWindow(pos);
        }
        
        [Event(EventIdDef.CloseSpecialTipPanelTip)]
        public void CloseTipWindowEvent(IEvent e)
        {
            CloseInfoWindow();
        }

        /// <summary>
        /// Always hides the tip, whatever its current state.
        /// </summary>
        private void CloseInfoWindow()
        {
            _tipIsOpen = false;
            Tip.SetActive(_tipIsOpen);
        }

        /// <summary>
        /// Toggles rather than opens, so a second click on the same tip button hides it, and a
        /// click on another row while the tip is open moves it but hides it too.
        /// </summary>
        private void SetInfoWindow(Vector3 pos)
        {
            _tipIsOpen = !_tipIsOpen;
            Tip.transform.position = pos +_offsetPos;
            Tip.SetActive(_tipIsOpen);
        }
        
        [ComponentEvent("SafeArea/ImageBG/Content/Scroll View", ViewEventType.ScrollValueChange, soundId: SoundIdDef.UIClick)]
        public void CloseInfoWindowScrollEvent(Vector2 value)
        {
            // Only scrolling during a drag hides the tip, so scroll changes that happen with no
            // drag leave it open.
            if (_isTouch)
            {
                _tipIsOpen = false;
                Tip.SetActive(_tipIsOpen);
            }
        }

        #endregion
    }
}
