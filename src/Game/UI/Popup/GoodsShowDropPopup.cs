/*
 * Shows the first pending drop of a goods entity and claims the drops when tapped. Opening stores
 * the entity, preloads a red and a normal pair of background and arrow sprites, then refreshes.
 * UpdateView sets the icon from the first drop item and picks one sprite pair by the drop list's
 * red flag. A tap dispatches a drop-detail event, asks the goods module to drop the items at the
 * entity's location, and runs the claimed handle. On success the popup is recycled; otherwise a
 * no-space notice is shown and the view is redrawn.
 */
using Cysharp.Threading.Tasks;
using Game;
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using XlsxConvert.Auto.GoodsConf;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GoodsShowDropPopup.prefab")]
    public class GoodsShowDropPopup : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private const string RedBgFileName = "CommonPopup3_Red.png";
        private const string RedArrowFileName = "CommonPopup4_Red.png";
        private const string NorBgFileName = "CommonPopup3.png";
        private const string NorArrowFileName = "CommonPopup4.png";
        private GoodsEntity _entity;

        [Component("PanelBG")]
        public UIImage PanelBg;

        [Component("PanelBG/Image")]
        public UIImage PanelArrow;
        
        [Component("PanelBG/ImageIcon")]
        public UIImage ImageIcon;

        /// <summary>
        /// Set through SetClientClaimedHandle and run after every drop attempt.
        /// </summary>
        private Func<UniTask> _actionCliamedHandle;


        private Sprite _redBg;
        private Sprite _redArrow;
        private Sprite _normalBg;
        private Sprite _normalArrow;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            _entity = context as GoodsEntity;

            // All four sprites are loaded once per open, so UpdateView can swap between them
            // without loading again.
            _redBg = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/",RedBgFileName));
            _redArrow = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/",RedArrowFileName));
            
            _normalBg = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/",NorBgFileName));
            _normalArrow = await LoadAssetAsync<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Popup/Textures/",NorArrowFileName));
            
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
            // With no drop items, the icon and background keep whatever they last showed.
            if (_entity.DropItems.IsEmpty())
            {
                return;
            }
            var resPath = GoodsUtils.GetGoodsResourcesPath(_entity.DropItems.GetFirstDropItem().GoodsId);
            var sprite = await LoadAssetAsync<Sprite>(resPath);
            ImageIcon.sprite = sprite;

            var isRed = _entity.DropItems.GetRed();
            if (isRed)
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
        
        [ComponentEvent("PanelBG")]
        public async UniTaskVoid OnPanelClick()
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GoodsEventDropDetail, _entity.EntityId);
            
            var goodsType = (GoodsTypeDef)_entity.GetIntProperty(GoodsPropertyDef.GoodsType);
            // Only TreasureBox, SeedsPackage and ResourcesTree goods pass the entity itself as the
            // base entity to DropGoods. Every other type passes null.
            var baseEntity = goodsType switch
            {
                GoodsTypeDef.TreasureBox => _entity,
                GoodsTypeDef.SeedsPackage => _entity,
                GoodsTypeDef.ResourcesTree => _entity,
                _ => null
            };
            var success = _goodsModule.DropGoods(_entity.Location, _entity.DropItems, baseEntity);
            // Runs whether or not the drop succeeded, and its task is not awaited.
            _actionCliamedHandle?.Invoke();
            if (success)
            {
                Recycle();
            }
            else
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                // On failure the popup stays open and redraws from the entity's current drop list.
                await UpdateView();
            }
        }

        public void SetClientClaimedHandle(Func<UniTask> handle)
        {
            _actionCliamedHandle = handle;
        }
    }
}
