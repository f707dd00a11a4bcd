/*
 * Clickable reward bubble above a goods entity. The entity either drops items or, as a theme tree
 * with SHOW_BOX_TYPE 1, grants castle-level rewards. OnOpen stores the GoodsEntity and preloads
 * the red and normal background and arrow sprites, then Refresh leads to UpdateView, which picks
 * the icon and the frame. A click dispatches a guide event, drops the items through GoodsModule,
 * grants any theme-tree rewards, clears SHOW_BOX_TYPE and runs the optional claim handler. The
 * popup recycles on success; otherwise it shows a no-space notice and redraws.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Task;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Singletons;
using vFrame.UI;
using Image = vFrame.UI.UIImage;
using Text = vFrame.UI.UIText;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/RewardShowDropPopup.prefab")]
    public class RewardShowDropPopup : UIObject
    {
        /// <summary>
        /// These file names are joined to the Popup textures folder in OnOpen. The red pair is used
        /// whenever DropItems reports red.
        /// </summary>
        private const string RedBgFileName = "CommonPopup3_Red.png"; 
        private const string RedArrowFileName = "CommonPopup4_Red.png"; 
        private const string NorBgFileName = "CommonPopup3.png"; 
        private const string NorArrowFileName = "CommonPopup4.png"; 
        private readonly GoodsModule _goodsModule =GetModule<GoodsModule>();
        private readonly PlayerModule _playerModule = GetModule<PlayerModule>();

        private GoodsEntity _entity;
        /// <summary>
        /// Set through SetClientClaimedHandle and null until then.
        /// </summary>
        private Func<UniTask> _actionCliamedHandle;

        [Component("PanelBG")]
        public Image PanelBg;

        [Component("PanelBG/Image")]
        public Image PanelArrow;

        [Component("PanelBG/ImageIcon")]
        public Image ImageIcon;

        [Component("PanelBG/ResImageIcon")]
        public Image ResImageIcon;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;

            // All four frame sprites are loaded once here, so UpdateView can switch frames without
            // loading again.
            _redBg = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/", RedBgFileName));
            _redArrow = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/", RedArrowFileName));

            _normalBg = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/", NorBgFileName));
            _normalArrow = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/", NorArrowFileName));
            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private Sprite _redBg;
        private Sprite _redArrow;
        private Sprite _normalBg;
        private Sprite _normalArrow;
        private List<RewardTypeDef> _rewardTypeList = new List<RewardTypeDef>();
        private List<int> _resourceIdList = new List<int>();
        private List<int> _resourceNumList = new List<int>();
        
        private async UniTask UpdateView()
        {
            // With SHOW_BOX_TYPE 0, the view is drawn only if DropItems has content. With any
            // other value it continues even with no drops.
            if (_entity.GetIntProperty(GoodsProto.SHOW_BOX_TYPE, 0) == 0)
            {
                if (_entity.DropItems == null || _entity.DropItems.IsEmpty())
                {
                    return;
                }
            }

            var goodsType = _entity.GetIntProperty(GoodsProto.GOODS_TYPE);
            var goodsId = _entity.GetIntProperty(GoodsProto.GOODS_ID);
            // Only theme trees set an icon here. For other goods types the icons keep their
            // previous sprites and only the frame is set.
            if (goodsType == (int)GoodsTypeDef.ThemeTree)
            {
                var themeId = _entity.GetIntProperty(GoodsProto.THEMEID);
                var list = ExhibitionHallUtils.ParseCastleLevelRewardItems(goodsId, themeId);
                if(list.Count <= 0) return;
                var rewardTypeDef = RewardTypeDef.None;
                // When SHOW_BOX_TYPE is 1, the loop takes the first item's reward type and stops;
                // otherwise the reward type stays None.
                foreach (var item in list)
                {
                    if (_entity.GetIntProperty(GoodsProto.SHOW_BOX_TYPE, 0) == 1 && rewardTypeDef == RewardTypeDef.None)
                    {
                        rewardTypeDef = item.RewardType;
                        break;
                    }
                }
                // A resource reward shows its resource icon in ResImageIcon. Failing that, the
                // first drop item's goods icon is shown in ImageIcon. With no DropItems, neither
                // icon changes.
                if (_entity.GetIntProperty(GoodsProto.SHOW_BOX_TYPE, 0) == 1 && rewardTypeDef != RewardTypeDef.None)
                {
                    var resourceType = rewardTypeDef.GetResourceTypeByRewardType();
                    var resPath = PathUtils.Combine("Assets/Bundles/UI/UICommon/Textures/", ResourceDef.ResourceIcons[resourceType]);
                    var resSprite = await LoadAssetAsync<Sprite>(resPath);
                    ResImageIcon.sprite = resSprite;
                    ResImageIcon.gameObject .SetActive(true);
                    ImageIcon.gameObject.SetActive(false);
                } else if (_entity.DropItems != null)
                {
                    var path = GoodsUtils.GetGoodsResourcesPath(_entity.DropItems.GetFirstDropItem().GoodsId);
                    var sprite = await LoadAssetAsync<Sprite>(path);
                    ImageIcon.sprite = sprite;
                    ImageIcon.gameObject.SetActive(true);
                    ResImageIcon.gameObject.SetActive(false);
                }
            }

            // The red frame is used only when DropItems exists and reports red; every other case
            // gets the normal pair.
            if (_entity.DropItems != null && _entity.DropItems.GetRed())
            {
                PanelBg.sprite = _redBg;
                PanelArrow.sprite = _redArrow;
            }
            else
            {
                PanelBg.sprite = _normalBg;
                PanelArrow.sprite = _normalArrow;
            }
        }

        [ComponentEvent("PanelBG", ViewDef.ViewEventType.ButtonClick, 0, 0, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnPanelClick()
        {
            // The guide event fires on every click, before any drop is attempted.
            GameApp.Instance().GetEventDispatcher()
                .DispatchEvent(EventIdDef.GuideClickGoods,_entity.EntityId);
            bool selectSuccess = false;
            // Missing or empty drops count as success, so such a click always ends in Recycle.
            if (_entity.DropItems != null && !_entity.DropItems.IsEmpty())
            {
                var goodsType = (GoodsTypeDef)_entity.GetIntProperty(GoodsProto.GOODS_TYPE);
                // Treasure boxes, seed packages and resource trees pass the entity itself as a
                // third argument to DropGoods; every other type uses the two-argument call.
                selectSuccess = goodsType switch
                {
                    GoodsTypeDef.TreasureBox => 
                        _goodsModule.DropGoods(_entity.Location, _entity.DropItems, _entity),
                    GoodsTypeDef.SeedsPackage =>
                        _goodsModule.DropGoods(_entity.Location, _entity.DropItems, _entity),
                    GoodsTypeDef.ResourcesTree => 
                        _goodsModule.DropGoods(_entity.Location, _entity.DropItems, _entity),
                    _ => _goodsModule.DropGoods(_entity.Location, _entity.DropItems),
                };
            }
            else
            {
                selectSuccess = true;
            }
            
            // Castle-level rewards depend only on the flag and the goods type, not on
            // selectSuccess. An empty reward string grants nothing.
            if (_entity.GetIntProperty(GoodsProto.SHOW_BOX_TYPE, 0) == 1)
            {
                var goodsType = _entity.GetIntProperty(GoodsProto.GOODS_TYPE);
                var goodsId = _entity.GetIntProperty(GoodsProto.GOODS_ID);
                if (goodsType == (int)GoodsTypeDef.ThemeTree)
                {
                    var themeId = _entity.GetIntProperty(GoodsProto.THEMEID);
                    var rewardStr = ExhibitionHallUtils.ParseCastleLevelReward(goodsId, themeId);
                    if (rewardStr.Length > 0)
                    {
                        RewardUtils.AddRewardsV3(rewardStr,_entity.EntityId);
                    }
                }
            }
            // Clearing the flag means later clicks skip the castle-level reward, so it is granted
            // at most once per flag set.
            _entity.SetIntProperty(GoodsProto.SHOW_BOX_TYPE, 0);
            _actionCliamedHandle?.Invoke();
            if (selectSuccess)
            {
                Recycle();
            }
            else
            {
                // 没有选择
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                // The redraw runs with the flag already cleared. For example, after a failed drop
                // from a theme tree that had flag 1, the popup now shows the first drop item's
                // icon in place of the resource icon.
                await UpdateView();
            }
        }

        public void SetClientClaimedHandle(Func<UniTask> handle)
        {
            _actionCliamedHandle = handle;
        }
    }
}
