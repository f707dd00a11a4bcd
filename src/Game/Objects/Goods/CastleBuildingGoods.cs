/*
 * Drives the view of a castle-building goods entity bound to the prefab named in its Asset
 * attribute. It reuses the build-state logic of the other goods views in a simpler form: a
 * countdown popup while building, otherwise a mark popup. IsBuildingCastle decides the state from
 * StartTime, BuildDuration and the game-server timestamp. Clicking opens a BuildPopup whose send
 * callback starts the build through GoodsModule, or the complete-immediately flow while building.
 * Refreshes after moving and on quick-worker events re-run UpdateView, and both cached popups are
 * recycled on close.
 */
#region

using Cysharp.Threading.Tasks;
using Game.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Common.Utils.Events;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.CompleteImmediately;
using UnityEngine;
using vFrame.Core.Base;
using vFrame.Core.Events;
using Object = UnityEngine.Object;

#endregion

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab")]
    public class CastleBuildingGoods : GoodsView
    {
        private GoodsModule _goodsModule = GetModule<GoodsModule>();
        private BuildCountdownPopup _castleBuildingPopup;
        private MarkPopup _markPopup;

        protected override int GetBindingDepth()
        {
            return 2;
        }

        public override async UniTask OnClick()
        {
            await base.OnClick();

            if (Entity.State == GoodsState.Unactivated) return;
            
            // Once start plus duration has passed, IsBuildingCastle returns false and the click
            // falls through to the build popup.
            if (IsBuildingCastle())
            {
                await OpenCompleteImmediately();
                return;
            }

            await OpenBuildPopup();
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();

            return true;
        }

        private async UniTask UpdateView()
        {
            // Everything is hidden first so exactly one of the two popups ends up visible.
            HideUI();
            if (IsBuildingCastle())
            {
                await OpenBuildingPopup();
                return;
            }

            await OpenMarkPopup();
        }


        private async UniTask OpenBuildingPopup()
        {
            if (null == _castleBuildingPopup)
            {
                _castleBuildingPopup = await CreateSubView<BuildCountdownPopup>(UIObject,Entity);
            }

            _castleBuildingPopup.SetVisible(true);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            // The four-tile offsets are used here, where BuildableGoods uses the single-tile ones.
            _castleBuildingPopup.SetPanelPosition(origin, GoodsDef.FourTileCenterOffset);
            // Refresh runs after positioning so the countdown shows the current remaining time.
            await _castleBuildingPopup.Refresh();
        }

        private async UniTask OpenMarkPopup()
        {
            if (null == _markPopup)
            {
                _markPopup = await CreateSubView<MarkPopup>(UIObject,Entity);
            }

            _markPopup.SetVisible(true);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            _markPopup.SetPanelPosition(origin, GoodsDef.FourTileCenterOffset);
        }

        /// <summary>
        /// Example: start 1000, duration 300; now 1299 is building, now 1300 is not; any start of
        /// zero or below is never building.
        /// </summary>
        private bool IsBuildingCastle()
        {
            var starTime = Entity.GetLongProperty((int)BuildProp.StartTime);
            if (starTime <= 0) return false;

            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

            return duration + starTime > now;
        }

        protected override void HideUI()
        {
            // Base hiding runs before this view's own two popups are hidden.
            base.HideUI();
            _castleBuildingPopup?.SetVisible(false);
            _markPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            // Refresh runs through OnRefresh and so re-runs UpdateView with the new position.
            await Refresh();
        }

        #region Countdown

        private async UniTask OpenCompleteImmediately()
        {
            var completeThreshold = FunctionUtils.GetIntValue(14);
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);

            // Same shortcut as the other goods views: if the remaining time is at or below the
            // configured threshold, the build completes without the dialog.
            if (Entity.GetLongProperty((int)BuildProp.StartTime) + duration - now <= completeThreshold)
            {
                _goodsModule.BuildComplete(Entity);
                _castleBuildingPopup?.SetVisible(false);
                return;
            }

            // Null-conditional calls guard against no view being returned.
            var completeImmediately = await CreateTopView<CompleteImmediately>(GetDestroyCancellationToken(), Entity);
            completeImmediately?.SetStopCallBack(StopWorking);
            completeImmediately?.SetCompleteCallBack(CompleteWorking);
            completeImmediately?.SetPlayAdCallback(OnAdPlayingFinish);
        }

        private async UniTaskVoid CompleteWorking()
        {
            _goodsModule.BuildComplete(Entity);
            _castleBuildingPopup?.SetVisible(false);
            await UniTask.CompletedTask;
        }

        private async UniTaskVoid StopWorking()
        {
            // When the module refuses to stop, the popup and view stay as they are.
            if (!_goodsModule.StopFellingOrBuilding(Entity)) return;

            _castleBuildingPopup?.Recycle();
            await Refresh();
        }

        #endregion
        
        #region Event

        [Event(global::Game.Constant.EventIdDef.QuickWorkerComplete)]
        public async UniTaskVoid QuickWorkerComplete(IEvent e)
        {
            await Refresh();
        }

        #endregion

        #region Craftsmen

        public async UniTask CraftsmenWorkingStart(int reduceTime)
        {
            // Ensures the countdown popup exists and is visible before the reduction animation
            // plays.
            await OpenBuildingPopup();
            _castleBuildingPopup?.PlayTimeReduceAnimation(reduceTime);
        }

        public void CraftsmenWorkingComplete()
        {
            _castleBuildingPopup?.CraftsmenWorkComplete();
        }

        #endregion
        
        /// <summary>
        /// A new BuildPopup each click, on the normal UI layer; its send button is routed to
        /// StartBuildingCastle.
        /// </summary>
        private async UniTask OpenBuildPopup()
        {
            var buildPopup
                = await CreateSubView<BuildPopup>(UIObject, Entity);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);
            buildPopup.SetPanelPosition(origin, GoodsDef.FourTilePopupOffset);
            buildPopup.SetSendClickCallBack(StartBuildingCastle);
        }
        
        private async UniTaskVoid StartBuildingCastle()
        {
            // Only asks the module to start the build; the view itself is not refreshed here.
            _goodsModule.StartBuild(Entity);
            await UniTask.CompletedTask;
        }


        protected override bool OnClose()
        {
            // Popups are recycled before base close runs, the reverse of the order in
            // BuildableGoods.
            _castleBuildingPopup?.Recycle();
            _castleBuildingPopup = null;
            _markPopup?.Recycle();
            _markPopup = null;
            return base.OnClose();
        }

        /// <summary>
        /// Completes the build and returns true only when it has started and its end time has
        /// passed.
        /// </summary>
        public bool CompletedImmediately()
        {
            var startTime = Entity.GetLongProperty((int)BuildProp.StartTime);
            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);

            var networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();

            if (startTime <= 0) return false;

            var now = networkManager.GetGameServerStamp();

            if (now < duration + startTime) return false;

            _goodsModule.BuildComplete(Entity);

            return true;
        }

        private async UniTaskVoid OnAdPlayingFinish(int subTime)
        {
            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);
            _castleBuildingPopup?.PlayTimeReduceAnimation(subTime);
            // Example: duration 300 and subTime 60 store 240; after a 1000 ms pause, cancelled if
            // the view is destroyed, the popup plays its completion effect.
            Entity.SetIntProperty((int)BuildProp.BuildDuration, duration - subTime);
            await UniTask.Delay(1000, cancellationToken: GetDestroyCancellationToken());
            _castleBuildingPopup?.CraftsmenWorkComplete();
        }


    }
}
