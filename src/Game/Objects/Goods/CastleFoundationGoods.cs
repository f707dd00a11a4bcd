/*
 * Scene view for a castle foundation item. Each refresh hides its popups, re-shows the help mark,
 * switches the icon and material between a not-built and a built look, and refreshes a decoration
 * sub-view. When the refresh context is true and the filled count reaches the required four, it
 * also opens the build popup. A click on an activated foundation hides the guide arrow, then opens
 * either the build popup or a help dialog, depending on the same count. The help mark and
 * decoration views are created once, cached in fields, and recycled and cleared in OnClose.
 * Confirming the build popup hands the entity to the goods module.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Common;
using Game.Constant;
using Game.Utils;
using Google.Protobuf.Collections;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Effects;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using IEvent = vFrame.Core.Events.IEvent;
using Hotfix.Game.Modules.Goods;
using vFrame.Core.Singletons;
using Hotfix.Common.Utils;
using vFrame.Core.Events;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsCastleFoundation.prefab")]
    public class CastleFoundationGoods : GoodsView
    {
        #region 变量声明
        
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private CastleFoundationQuestionPopup _question;
        
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        /// <summary>
        /// Required filled count that IsCanBuilding compares FullCount against: a count of 3 leads
        /// to the help dialog on click, while 4 or more leads to the build popup.
        /// </summary>
        private const int _placeCount = 4;
        private FoundationDecorationView _foundationDecorationView;
        private CastleArrowPopup _castleArrow;

        #endregion
        
        
        #region UI回调
        public override async UniTask OnClick()
        {
            await base.OnClick();

            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            // The guide arrow is hidden before either popup opens, whichever branch runs.
            _castleArrow?.SetVisible(false);
            if (IsCanBuilding())
            {
                //可以建造
                await OpenBuildPopup();
                return;
            }

            await OpenHelpDialog();
        }
        #endregion

        #region 资源绑定

        protected override int GetBindingDepth()
        {
            return 2;
        }
        #endregion

        #region 刷新显示
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView(context);
            return true;
        }
        
        
        private async UniTask UpdateView(object context = null)
        {
            // Everything is hidden first, so each popup reappears only if the steps below decide
            // it should for the current state.
            HideUI();
            await OpenHelpMarkPopup();

            await UpdateCastleFoundationView();
            await OpenFoundationDecoration();

            bool isCanBuilding = IsCanBuilding();
            // Context must be null or a boxed bool, because the cast unboxes it. Only true,
            // together with enough filled places, auto-opens the build popup; false or null just
            // redraws.
            if (context != null && (bool)context && isCanBuilding)
            {
                await OpenBuildPopup();
            }
        }

        //刷新地基物件
        private async UniTask UpdateCastleFoundationView()
        {
            int fullCount = Entity.GetIntProperty(CastleFoundation.FullCount);
            //是否可建造状态
            bool isShowBuilding = _goodsModule.SceneContainerCastleFormula(Entity);
            // The not-built look is used when nothing is filled and the scene formula check fails,
            // or whenever the state is not Normal. For example, FullCount 0 with the check true in
            // Normal state falls through to the built icon.
            if ((fullCount <= 0 && !isShowBuilding) || Entity.State != GoodsState.Normal)
            {
                //闪光效果
                string unBuiltIconPath = Entity.GetStringProperty(CastleFoundation.NoBuiltIcon);
                // The icon property holds a path relative to the objects bundle folder and is
                // joined to it here.
                string fullUnBuiltIconPath = PathUtils.Combine("Assets/Bundles/Objects/", unBuiltIconPath);
                await GoodsContent.UpdateIcon(fullUnBuiltIconPath);
                this.GoodsContent?.SetMaterial(GoodsMaterialType.NotBuilt);
                return;
            }

            //已建造
            this.GoodsContent?.SetMaterial(GoodsMaterialType.Normal);
            string iconPath = Entity.GetStringProperty(CastleFoundation.Icon);
            string fullIconPath = PathUtils.Combine("Assets/Bundles/Objects/", iconPath);
            if (this.GoodsContent != null)
            {
                await this.GoodsContent.UpdateIcon(fullIconPath);    
            }
        }

        //刷新四块完成的修饰view
        private async UniTask OpenFoundationDecoration()
        {
            // Created once and parented under the content transform, so it follows the item's
            // content.
            if (_foundationDecorationView == null)
            {
                Transform goodsContentTransform = this.GoodsContent.GetGoodsContentTransform();
                var view = await CreateSubView<FoundationDecorationView>(goodsContentTransform, Entity);
                _foundationDecorationView = view;
            }

            await _foundationDecorationView.Refresh();
            
            //2*2物件的居中
            _foundationDecorationView.SetLocalPosition(new Vector2(-277 * 0.01f, -50 * 0.01f));
        }
        
        //刷新帮助标识view显示
        private async UniTask OpenHelpMarkPopup()
        {
            if (_question == null)
            {
                var view = await CreateSubView<CastleFoundationQuestionPopup>(UIObject, Entity); 
                _question = view;
            }

            // The help mark shows only in the Normal state; other states keep it hidden.
            _question.SetVisible(Entity.State == GoodsState.Normal);
            // The tile origin is converted from the parent's local space to world space to anchor
            // the popup.
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The anchor uses the four-tile centre offset moved 50 units down.
            _question.SetPanelPosition(parentPosition, new Vector2(GoodsDef.FourTileCenterOffset.x, GoodsDef.FourTileCenterOffset.y - 50));
        }

        #endregion

        #region 建造

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await Refresh();
        }

        private bool IsCanBuilding()
        {
            return Entity.GetIntProperty(CastleFoundation.FullCount) >= _placeCount;
        }
        
        private async UniTask OpenBuildPopup()
        {
            // A new build popup is created on every call and is not kept in a field.
            var view = await CreateSubView<BuildPopup>(UIObject, Entity);
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            view.SetPanelPosition(parentPosition, GoodsDef.FourTilePopupOffset);
            // Confirming in the popup runs StartBuildingCastle for this entity.
            view.SetSendClickCallBack(StartBuildingCastle);
        }
        
        #endregion
        
        #region UI管理

        protected override void HideUI()
        {
            base.HideUI();
            _question?.SetVisible(false);
        }

        protected override bool OnClose()
        {
            _question?.Recycle();
            // Clearing the field makes the next refresh create a fresh help mark instead of
            // reusing a recycled one.
            _question = null;
            _foundationDecorationView?.Recycle();
            _foundationDecorationView = null;
            return base.OnClose();
        }
        
        #endregion
        #region 点击事件

        private async UniTask OpenHelpDialog()
        {
            await View.CreateTopView<CastleHelpDialog>(GetDestroyCancellationToken(), Entity);
        }
        #endregion

        private async UniTaskVoid StartBuildingCastle()
        {
            // The work is synchronous; the completed task only satisfies the async signature the
            // callback expects.
            _goodsModule.StartBuildingCastle(Entity);
            await UniTask.CompletedTask;
        }
        
        /// <summary>
        /// Shows the guide arrow for 4000 ms and creates it on first use. The delay is cancelled if
        /// the view is destroyed, and a click during the wait hides the arrow early.
        /// </summary>
        public async UniTask ShowGuideTipsArrow()
        {
            if (_castleArrow == null)
            {
                var view = await CreateSubView<CastleArrowPopup>(UIObject, Entity);
                _castleArrow = view;
            }
            _castleArrow.SetVisible(true);
            
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The arrow sits 1.3 right of and 1 above the world anchor, with z forced to 0.
            _castleArrow.SetPanelPosition(new Vector3(parentPosition.x + 1.3f, parentPosition.y + 1f, 0), GoodsDef.PopupOffset);
            await UniTask.Delay(4000, cancellationToken: GetDestroyCancellationToken());
            _castleArrow?.SetVisible(false);
        }
    }
}
