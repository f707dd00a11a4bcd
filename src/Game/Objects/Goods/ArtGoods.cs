/*
 * Art goods that need maintenance. A refresh shows a maintain popup while MaintainModule marks the
 * entity, and a sparkle effect while the goods is unlocked with no build stamp. Maintenance is
 * triggered by a click or by the popup's callback; both run OnMaintainArtGoods, which broadcasts
 * events through the game event dispatcher, waits 600 ms and then asks GoodsModule to carry it
 * out. The popup can move between the goods' UIObject and the floating UI canvas, and both the
 * popup and the effect are created lazily and recycled in OnClose.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Maintain;
using Hotfix.Game.UI.Effects;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using Game;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Goods;
using Spine.Unity;
using vFrame.Core.Events;
using EventChange = Hotfix.Common.Constant.EventChange;

namespace Hotfix.Game.Objects.Goods
{
    public class ArtGoods : GoodsView
    {
        private readonly MaintainModule _maintainModule = View.GetModule<MaintainModule>();
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        /// <summary>
        /// Prefab path that the hand-point effect loads in ShowCompleteEffect.
        /// </summary>
        private const string effectPath = "Assets/Bundles/Effects/Prefabs/EFF_BaoXiangLiZi.prefab";
        private MaintainArtPopup _maintainArtPopup;
        /// <summary>
        /// Set for the length of OnMaintainArtGoods' delay, so repeated clicks in that window do
        /// nothing.
        /// </summary>
        private bool _isMaintain;
        private GoodsEffectHandPoint _effectHandle;

        public override async UniTask OnClick()
        {
            await base.OnClick();
            await OnMaintainArtGoods();
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // Calls the base class's OnRefresh directly, so this class's UpdateView does not run
            // from OnOpen.
            await base.OnRefresh();
            
            return true;
        }

         protected override async UniTask<bool> OnRefresh(object context = null)
         {
             await base.OnRefresh(context);
             await UpdateView();
             return true;
         }

        /// <summary>
        /// Hides the popup and updates the effect, then shows the popup again only while the entity
        /// is under maintenance.
        /// </summary>
        private async UniTask UpdateView()
        {
            _maintainArtPopup?.SetVisible(false);
            await ShowCompleteEffect();
            if (!_maintainModule.EntityIsMaintain(Entity.EntityId))
            {
                return;
            }

            await OpenMaintainPopup();
        }

        private async UniTask OpenMaintainPopup()
        {
            if (_maintainArtPopup == null)
            {
                var guideGroup = GetModule<GuideModule>().GetDoingGuideGroup();
                RectTransform mainUiTrans = Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel(LevelDef.FloatUIObject);
                // While the doing guide group is 11, the popup is parented to the floating UI
                // canvas instead of the goods' UIObject.
                var desParent = guideGroup == 11 ? mainUiTrans : UIObject;
                _maintainArtPopup = await CreateSubView<MaintainArtPopup>(desParent, Entity);
                // Bound once at creation, so the popup's button runs the same path as clicking the
                // goods.
                _maintainArtPopup.SetMaintainCallBack(OnMaintainArtGoods);
            }

            _maintainArtPopup.SetVisible(true);
            // The popup is refreshed before it is positioned.
            await _maintainArtPopup.Refresh();
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _maintainArtPopup.SetPanelPosition(goodsPos, GoodsDef.PopupOffset);
        }

        protected override void HideUI()
        {
            base.HideUI();
            _maintainArtPopup?.SetVisible(false);
            _effectHandle?.HideEffect();
        }

        /// <summary>
        /// Hides only the popup and leaves the effect as it is.
        /// </summary>
        public void HideMaintainUI()
        {
            _maintainArtPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await Refresh();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        /// <summary>
        /// OnArtStateComplete is dispatched on every call, before the maintenance check; the rest
        /// runs only for a maintained entity that is not already being maintained.
        /// </summary>
        private async UniTask OnMaintainArtGoods()
        {
            var eventDispatcher = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher();
            eventDispatcher.DispatchEvent(EventChange.OnArtStateComplete, Entity.EntityId);
            if (!_maintainModule.EntityIsMaintain(Entity.EntityId))
            {
                return;
            }

            if (_isMaintain)
            {
                return;
            }

            _isMaintain = true;
            eventDispatcher.DispatchEvent(EventChange.OnArtRefreshParent, Entity.EntityId);
            // The delay runs on Update timing and is cancelled if this view is destroyed.
            await UniTask.Delay(600, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            _goodsModule.MaintainArtGoods(Entity);
            _isMaintain = false;
        }

        protected override bool OnClose()
        {
            _maintainArtPopup?.Recycle();
            _maintainArtPopup = null;
            _effectHandle?.Recycle();
            _effectHandle = null;
            return base.OnClose();
        }

        /// <summary>
        /// An isReset of true returns the popup to the goods' UIObject, while false moves it to the
        /// floating UI canvas; nothing happens before the popup exists.
        /// </summary>
        public void ChangeGoodsHeadTipLayer(bool isReset)
        {
            RectTransform mainUiTrans = Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel(LevelDef.FloatUIObject);
            var target =  isReset ? UIObject : mainUiTrans;
            _maintainArtPopup?.PlaceToParent(target);
        }

        /// <summary>
        /// The effect shows only when BuildTimeStamp is at most 0 and the state is Unlocked;
        /// otherwise any existing effect is hidden.
        /// </summary>
        private async UniTask ShowCompleteEffect()
        {
            var buildTimeStamp = Entity.GetIntProperty(GoodsDef.BuildTimeStamp);
            if (buildTimeStamp > 0 || Entity.State != GoodsState.Unlocked)
            {
                _effectHandle?.HideEffect();
                return;
            }

            if (_effectHandle == null)
            {
                // Created as a child of the goods' transform and offset along x in local space.
                _effectHandle = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _effectHandle.SetEffectPath(effectPath);
                _effectHandle.SetLocalPosition(new Vector3(1.385f, 0f, 0f));
            }

            await _effectHandle.ShowEffect();
        }
    }
}
