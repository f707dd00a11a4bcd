/*
 * Board goods item that carries an ad popup. Opening creates the popup once as a sub-view and
 * places it above the item's tile. Finishing a move places it again, HideUI hides it, and closing
 * recycles it so a later open builds a new one. A click on an activated item opens the
 * FetchImmediately view unless its end time plus cooldown has already passed. CompletedImmediately
 * decrements the ad-goods record and removes the entity from the goods module.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Ad;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.CompleteImmediately;
using Hotfix.Game.UI.Popup;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class AdGoods : GoodsView
    {
        private AdPopup _adPopup;
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly AdGoodsModule _adGoodsModule = GetModule<AdGoodsModule>();
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            await CreateAdPopup();
            return true;
        }
        
        protected override bool OnClose()
        {
            RecycleAdPopup();
            return base.OnClose();
        }
        
        private async UniTask CreateAdPopup()
        {
            if (_adPopup == null)
            {
                // The popup is parented to UIObject and receives the entity.
                var view = await CreateSubView<AdPopup>(UIObject, Entity);
                _adPopup = view;
            }
            UpdateAdPopup();
        }
        
        private void UpdateAdPopup()
        {
            // Guards calls made after closing or before the popup exists, such as MovingComplete.
            if (_adPopup == null) return;
            // The tile origin is converted from the parent's local space to world space. The panel
            // offset is the goods definition's center offset raised by 50 on y, so a center offset
            // of (0, 80) gives (0, 130).
            var vector = Transform.parent.TransformPoint(Entity.TileOrigin);
            var v2 = new Vector2(GoodsDef.CenterOffset.x, GoodsDef.CenterOffset.y + 50);
            _adPopup.SetVisible(true);
            _adPopup.SetPanelPosition(vector, v2);
        }
        
        private void RecycleAdPopup()
        {
            if (_adPopup != null) _adPopup.Recycle();
            _adPopup = null;
        }

        protected override void HideUI()
        {
            _adPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            UpdateAdPopup();
        }
        
        public override async UniTask OnClick()
        {
            await base.OnClick();
            
            //处于未激活状态直接返回
            if (Entity.State == GoodsState.Unactivated) return;
            
            var now = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            var endTime = Entity.GetLongProperty(216, 0);
            var coolDown = Entity.GetIntProperty(215, 0);
            // Returns without opening the view only when an end time is set (above 0) and server
            // time has reached end time plus cooldown. For example, with endTime 1000 and coolDown
            // 60 it returns from now 1060 on. An endTime of 0, the default when the property is
            // absent, always opens the view.
            if (endTime > 0 && now >= endTime + coolDown)
                return;
            
            // The view receives the entity as context and is cancelled together with this view's
            // destruction.
            await CreateTopView<FetchImmediately>(cancellationToken: GetDestroyCancellationToken(), context: Entity);
        }

        protected override int GetBindingDepth() => 2;

        public bool CompletedImmediately()
        {
            // Always reports true. The ad-goods record is decremented before the entity is removed
            // from the goods module by id.
            _adGoodsModule.DecAdGoodsInfo(Entity);
            _goodsModule.RemoveSingleGoods(Entity.EntityId, false);
            return true;
        }
    }
}
