/*
 * Goods view for a building that can be moved onto a matching foundation. A click, unless the
 * goods is unactivated or already moving, looks up the foundation and opens a PalaceMoveControl
 * whose completion callback asks GoodsModule to place the building. IsPlayAnimation checks for a
 * matching foundation, the miraculous update notice or a devoured-goods link. Its result decides
 * whether the arrow popup and the click animation are shown after open, refresh, appear and move
 * completion.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Game.Modules.Goods;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Popup;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class SuperlativeBuildingGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        private CastleArrowPopup _castleArrowPopup;
        /// <summary>
        /// Set once the move animation starts; from then on OnClick returns early.
        /// </summary>
        private bool _isFlying;

        public override async UniTask OnClick()
        {
            if(Entity.State == GoodsState.Unactivated) return;
            if(_isFlying) return;
            await OpenMoveControl();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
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
            await OpenArrowTipsPopup();
        }

        public async UniTask RefreshGoods()
        {
            await UpdateView();
            if(IsPlayAnimation())
                GoodsContent?.PlayAnimation("WuPinDianJi2");
        }

        private async UniTask OpenArrowTipsPopup()
        {
            if(!IsPlayAnimation()) return;
            if (null == _castleArrowPopup)
            {
                // Created once and then reused; OnClose recycles it.
                _castleArrowPopup = await this.CreateSubView<CastleArrowPopup>(UIObject, Entity);
            }
            
            _castleArrowPopup.SetVisible(true);
            // The tile origin is local to the parent, so it is converted to world space, lifted 1
            // unit above the tile and flattened to z 0.
            Vector3 worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _castleArrowPopup.SetPanelPosition(
                new Vector3(worldPosition.x, worldPosition.y + 1f, 0),
                GoodsDef.PopupOffset);
        }
        
        protected override bool OnClose()
        {
            base.OnClose();
            _castleArrowPopup?.Recycle();
            _castleArrowPopup = null;
            return true;
        }

        protected override void HideUI()
        {
            _castleArrowPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await Refresh();
            if(IsPlayAnimation())
                GoodsContent?.PlayAnimation("WuPinDianJi2");
        }

        protected override void AfterAppear()
        {
            base.AfterAppear();
            if(IsPlayAnimation())
                GoodsContent?.PlayAnimation("WuPinDianJi2");
        }

        private async UniTask OpenMoveControl()
        {
            ulong foundationID = _goodsModule.FindBuildingToCastleEntity(Entity);
            // The id is unsigned, so this check only catches 0, which means no foundation was
            // found.
            if (foundationID <= 0)
                return;

            // The arrow and the content are hidden so they are not shown while the move control
            // animates.
            _castleArrowPopup?.SetVisible(false);
            GoodsContent.SetActive(false);
            MoveMessage message = new MoveMessage(Entity, GetTransformPosition(), foundationID);
            var moveControl = await CreateSubView<PalaceMoveControl>(UIObject, message);
            // The callback is registered before the animation starts, so it is in place when the
            // animation ends.
            moveControl.SetDoMoveCompleteCallBack(BuildingPalaceToFoundation);
            moveControl.ExecuteAnimation();
            _isFlying = true;
        }

        private void BuildingPalaceToFoundation()
        {
            _goodsModule.PalaceMoveToFoundation(Entity);
        }
        
        private bool IsPlayAnimation()
        {
            // Checks run in order and stop at the first true one: a foundation goods in the
            // module, the miraculous update notice, then a non-zero devoured-goods result.
            if(FindFoundation())
                return true;
            if (Entity.GetIntProperty(GoodsProperty.GtUpdateNotice) == GoodsUpdateNoticeType.Miraculous)
                return true;
            return _goodsModule.FilterCastleToDevouredGoods(Entity.EntityId) != 0 ;
        }

        private bool FindFoundation()
        {
            var config = GoodsUtils.GetGoodsConfig(Entity.GetIntProperty(GoodsProperty.GtId));
            if (null == config)
                return false;
            // No config for the goods id means no foundation; otherwise any goods found by the
            // config's ResourceId counts.
            return _goodsModule.FilterByGoodsId(config.ResourceId).Count > 0;
        }
    }
}
