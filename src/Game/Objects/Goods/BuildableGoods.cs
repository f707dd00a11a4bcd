/*
 * Drives the on-map view of a buildable goods entity. It picks which floating popup sits over the
 * entity's tile from the StartTime, BuildDuration and LastBuild properties compared against the
 * game-server timestamp. Clicks open either a fresh BuildPopup or, once a build has started, the
 * complete-immediately flow. UpdateView runs on refresh, after moving and on worker-resource
 * events: it hides every cached popup, then shows the craftsmen mark, the plain mark or the
 * countdown. Popups are created lazily, kept in fields and recycled and cleared on close.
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
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Popup;
using Hotfix.Game.UI.CompleteImmediately;
using Hotfix.Engine.Views;
using UnityEngine;
using vFrame.Core.Base;
using vFrame.Core.Events;
using Object = UnityEngine.Object;

#endregion

namespace Hotfix.Game.Objects.Goods
{
    public class BuildableGoods : GoodsView
    {
        #region Fields

        /// <summary>
        /// Resolved once per instance: SceneModule supplies the free worker count, and GoodsModule
        /// starts, stops and completes builds and reports the craftsmen time limit.
        /// </summary>
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        /// <summary>
        /// Each popup is created on first need and then only toggled visible; OnClose recycles and
        /// nulls them so a later open creates fresh instances.
        /// </summary>
        private MarkPopup _markPopup;
        private BuildCountdownPopup _countdownPopup;
        private CraftsmenMarkPopup _craftsmenMarkPopup;
        private CastleArrowPopup _castleArrow;
        #endregion

        #region Inherited

        public override async UniTask OnClick()
        {
            await base.OnClick();

            // Unactivated goods still receive the base click handling but open nothing of their
            // own.
            if (Entity.State == GoodsState.Unactivated) return;

            // With the LastBuild flag set, the click stops here and no build popup opens.
            if (Entity.GetBooleanProperty((int)BuildProp.LastBuild)) return;

            // A nonzero start time means a build is already running, so the click goes to the
            // complete-immediately flow instead of the build popup.
            if (Entity.GetLongProperty((int)BuildProp.StartTime) != 0)
            {
                await OpenCompleteImmediately();
                return;
            }

            // The mark is hidden so it does not show under the build popup.
            _markPopup?.SetVisible(false);

            // Unlike the marks, the BuildPopup is not cached: each click creates a new one on the
            // higher UI layer.
            var buildPopup
                = await CreateSubView<BuildPopup>(UIObjectHigh, Entity);

            // TileOrigin is in the parent's local space; converting it to world space places the
            // popup over the tile.
            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            buildPopup.SetPanelPosition(origin, GoodsDef.PopupOffset);
        }

        public override async UniTask ShowInfo()
        {
            var buildPopup
                = await CreateSubView<BuildPopup>(UIObjectHigh, Entity);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            buildPopup.SetPanelPosition(origin, GoodsDef.PopupOffset);
        }

        private async UniTask<bool> UpdateView()
        {
            _markPopup?.SetVisible(false);
            _countdownPopup?.SetVisible(false);
            _craftsmenMarkPopup?.SetVisible(false);

            // Non-interactive entities keep all popups hidden, since they were all hidden above.
            if (Entity.Interactive())
            {
                var start = Entity.GetLongProperty((int)BuildProp.StartTime);
                var isShowCraftsmenMark = IsShowCraftsmenMark();

                // The craftsmen mark takes precedence: when it shows, the plain mark below is
                // skipped even with no build started.
                if (isShowCraftsmenMark)
                {
                    await OpenCraftsmenWorkPopup();
                }

                if (start == 0  && !isShowCraftsmenMark)
                {
                    if (_markPopup == null)
                        _markPopup = await CreateSubView<MarkPopup>(UIObject);
                    else
                        _markPopup.SetVisible(true);

                    var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

                    _markPopup.SetPanelPosition(origin, GoodsDef.CenterOffset);
                    return true;
                }

                // Example: start 1000, duration 300, now 1200 gives 1200 < 1300, so the countdown
                // shows; from now 1300 on nothing shows.
                var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();

                var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);


                if (now < start + duration )
                {
                    await OpenCountDownPopup();
                }
            }

            return true;
        }

        private async UniTask OpenCraftsmenWorkPopup()
        {
            if (_craftsmenMarkPopup == null)
                _craftsmenMarkPopup = await CreateSubView<CraftsmenMarkPopup>(UIObject);

            _craftsmenMarkPopup.SetVisible(true);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            _craftsmenMarkPopup.SetPanelPosition(origin, GoodsDef.CenterOffset);
        }

        private async UniTask OpenCountDownPopup()
        {
            if (_countdownPopup == null)
                _countdownPopup = await CreateSubView<BuildCountdownPopup>(UIObject, Entity);

            _countdownPopup.SetVisible(true);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            _countdownPopup.SetPanelPosition(origin, GoodsDef.CenterOffset);
            // Refresh runs after positioning so the popup shows the current remaining time.
            await _countdownPopup.Refresh();
        }

        #endregion

        #region Base

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // The refresh result is whatever UpdateView returns, which is true on every path.
            return await UpdateView();
        }

        /// <summary>
        /// Base close runs first, then each popup is recycled and its field cleared so stale
        /// references are not reused.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            if (_markPopup != null)
            {
                _markPopup.Recycle();
                _markPopup = null;
            }

            if (_countdownPopup != null)
            {
                _countdownPopup.Recycle();
                _countdownPopup = null;
            }

            if (_craftsmenMarkPopup != null)
            {
                _craftsmenMarkPopup.Recycle();
                _craftsmenMarkPopup = null;
            }

            _castleArrow?.Recycle();
            _castleArrow = null;
            return true;
        }

        protected override void HideUI()
        {
            _markPopup?.SetVisible(false);
            _countdownPopup?.SetVisible(false);
            _craftsmenMarkPopup?.SetVisible(false);
            _castleArrow?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await UpdateView();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        #endregion

        #region Craftsmen

        /// <summary>
        /// Makes sure the countdown popup exists and is shown before animating the reduction, then
        /// hides both marks so only the countdown remains.
        /// </summary>
        public async UniTask CraftsmenWorkingStart(int reduceTime)
        {
            await OpenCountDownPopup();
            _countdownPopup?.PlayTimeReduceAnimation(reduceTime);
            _craftsmenMarkPopup?.SetVisible(false);
            _markPopup?.SetVisible(false);
        }

        public void CraftsmenWorkingComplete()
        {
            _countdownPopup?.CraftsmenWorkComplete();
        }

        public bool IsShowCraftsmenMark()
        {
            // Only builds not yet started can show the mark.
            if (Entity.GetLongProperty((int)BuildProp.StartTime) > 0)
                return false;

            var freeWorkers = _sceneModule.GetCurrentSceneFreeWorkerCount();

            if (freeWorkers > 0)
            {
                return false;
            }

            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);

            // Example: no free workers, a craftsmen limit of 600 and a duration of 500 give true;
            // a limit of 400 or one free worker gives false.
            var leftTime = _goodsModule.GetCraftsmenMaxTimes();

            return leftTime >= duration;
        }

        public async UniTask RefreshPaymentStatus()
        {
            _countdownPopup?.RefreshPaymentStatus();

            await OpenArrowPopup();

            // The arrow stays for 4000 ms; the delay is tied to the destroy token so it is
            // cancelled with the view.
            await UniTask.Delay(4000, cancellationToken: GetDestroyCancellationToken());

            _castleArrow?.SetVisible(false);
        }

        private async UniTask OpenArrowPopup()
        {
            if (_castleArrow == null)
                _castleArrow = await CreateSubView<CastleArrowPopup>(UIObject, Entity);

            _castleArrow.SetVisible(true);

            var origin = Transform.parent.TransformPoint(Entity.TileOrigin);

            // The arrow is lifted one unit above the tile origin, with z set to 0.
            _castleArrow.SetPanelPosition(new Vector3(origin.x,origin.y + 1,0), GoodsDef.PopupOffset);
        }

        #endregion

        #region Event

        [Event(global::Game.Constant.EventIdDef.WorkerResourcesRefresh)]
        public async UniTaskVoid WorkerResourcesRefresh(IEvent e)
        {
            // Running builds are skipped here; only not-started goods need to re-pick between the
            // craftsmen mark and the plain mark when worker counts change.
            if (Entity.GetLongProperty((int)BuildProp.StartTime) > 0) return;

            await UpdateView();
        }


        [Event(global::Game.Constant.EventIdDef.QuickWorkerComplete)]
        public async UniTaskVoid QuickWorkerComplete(IEvent e)
        {
            // Refresh goes through OnRefresh, which ends in UpdateView.
            await Refresh();
        }

        #endregion

        #region Countdown


        private async UniTask OpenCompleteImmediately()
        {
            // Example: start 1000, duration 300, now 1250 leaves 50; if 50 is at or below the
            // configured threshold, the build completes at once without opening the dialog.
            var completeThreshold = FunctionUtils.GetIntValue(14);
            var now = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var duration = Entity.GetIntProperty((int)BuildProp.BuildDuration);

            if (Entity.GetLongProperty((int)BuildProp.StartTime) + duration - now <= completeThreshold)
            {
                _goodsModule.BuildComplete(Entity);
                _countdownPopup?.SetVisible(false);
                return;
            }

            // The returned view may be null, hence the null-conditional calls that wire the stop,
            // complete and ad callbacks.
            var completeImmediately = await CreateTopView<CompleteImmediately>(GetDestroyCancellationToken(), Entity);
            completeImmediately?.SetStopCallBack(StopWorking);
            completeImmediately?.SetCompleteCallBack(CompleteWorking);
            completeImmediately?.SetPlayAdCallback(OnAdPlayingFinish);
        }

        private async UniTaskVoid StopWorking()
        {
            // When the module refuses to stop, the popup and view stay unchanged.
            if (!_goodsModule.StopFellingOrBuilding(Entity)) return;

            _countdownPopup?.Recycle();
            await Refresh();
        }

        private async UniTaskVoid CompleteWorking()
        {
            _goodsModule.BuildComplete(Entity);
            _countdownPopup?.SetVisible(false);
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Completes the build and returns true only when it has started and its end time has
        /// passed; otherwise nothing changes.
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
            _countdownPopup?.PlayTimeReduceAnimation(subTime);
            // Example: duration 300 and subTime 60 store 240, moving the end time 60 earlier;
            // after a 1000 ms pause the popup plays its completion effect.
            Entity.SetIntProperty((int)BuildProp.BuildDuration, duration - subTime);
            await UniTask.Delay(1000, cancellationToken: GetDestroyCancellationToken());
            _countdownPopup?.CraftsmenWorkComplete();

        }

        #endregion

    }
}
