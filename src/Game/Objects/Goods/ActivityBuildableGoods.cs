/*
 * Drives the map object for an activity building. A click opens a build popup, or, once a build
 * has started, the finish-early flow; each refresh shows either a marker or a countdown above the
 * tile. The state lives on Entity: BuildStartTimeStamp stays 0 until building begins, and
 * BuildTime is the required duration, which is compared against the game server stamp. The marker
 * and countdown popups are created lazily, toggled on each UpdateView and recycled in OnClose. The
 * finish-early dialog's stop, complete and ad callbacks lead back into GoodsModule calls made
 * here.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.CompleteImmediately;
using Hotfix.Game.UI.Popup;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class ActivityBuildableGoods : GoodsView
    {
        /// <summary>
        /// Module that owns the build state changes; this view only calls BuildComplete and
        /// StopFellingOrBuilding on it.
        /// </summary>
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        /// <summary>
        /// Marker shown while the goods is interactive but no build has started; it is created on
        /// first need and reused until OnClose.
        /// </summary>
        private MarkPopup _markPopup;
        /// <summary>
        /// Countdown shown while a build is in progress; it is also created once and reused.
        /// </summary>
        private BuildCountdownPopup _countdownPopup;

        public override async UniTask OnClick()
        {
            await base.OnClick();
            // Unactivated goods ignore clicks once the base handling has run.
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            // A nonzero start stamp means a build is underway, so a click goes to the finish-early
            // flow instead of the build popup.
            var isBuilding = Entity.GetLongProperty(GoodsDef.BuildStartTimeStamp) != 0;
            if (isBuilding)
            {
                await OpenCompleteImmediately();
                return;
            }

            // Hides the marker so it does not overlap the build popup, which opens above it on
            // UIObjectHigh.
            _markPopup?.SetVisible(false);
            var popup = await CreateSubView<ActivityBuildPopup>(UIObjectHigh, Entity);
            // Converts the tile origin from the parent's local space to world space, so the popup
            // can be anchored over the goods.
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            popup.SetPanelPosition(goodsPos, GoodsDef.PopupOffset);
        }

        /// <summary>
        /// Opens the same build popup as OnClick but skips the state checks and does not hide the
        /// marker.
        /// </summary>
        public override async UniTask ShowInfo()
        {
            var popup = await CreateSubView<ActivityBuildPopup>(UIObjectHigh, Entity);
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            popup.SetPanelPosition(goodsPos, GoodsDef.PopupOffset);
        }

        /// <summary>
        /// Hides both popups first, then shows at most one of them based on the entity's state; it
        /// returns true on every path.
        /// </summary>
        private async UniTask<bool> UpdateView()
        {
            _markPopup?.SetVisible(false);
            _countdownPopup?.SetVisible(false);
            // Non-interactive goods keep both popups hidden.
            if (!Entity.Interactive())
            {
                return true;
            }

            var buildStampTime = Entity.GetLongProperty(GoodsDef.BuildStartTimeStamp);
            if (buildStampTime == 0)
            {
                if (_markPopup == null)
                {
                    _markPopup = await CreateSubView<MarkPopup>(UIObject);
                }
                else
                {
                    _markPopup.SetVisible(true);
                }

                var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
                _markPopup.SetPanelPosition(goodsPos, GoodsDef.CenterOffset);
                return true;
            }
            
            var netWorkStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var needBuildTime = Entity.GetIntProperty(GoodsDef.BuildTime);
            // Example: start 1000, BuildTime 300 and server stamp 1200 give 1200 < 1300, so the
            // countdown shows; at 1300 or later neither popup is shown.
            if (netWorkStamp < buildStampTime + needBuildTime)
            {
                await OpenCountDownPopup();
            }

            return true;
        }

        /// <summary>
        /// Creates the countdown on first use, then repositions and refreshes it on every call, so
        /// repeated refreshes reuse one instance.
        /// </summary>
        private async UniTask OpenCountDownPopup()
        {
            if (_countdownPopup == null)
            {
                _countdownPopup = await CreateSubView<BuildCountdownPopup>(UIObject, Entity);
            }

            _countdownPopup.SetVisible(true);
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _countdownPopup.SetPanelPosition(goodsPos, GoodsDef.CenterOffset);
            await _countdownPopup.Refresh();
        }

        /// <summary>
        /// Only the base open runs here; the popups are set up by OnRefresh through UpdateView.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            return await UpdateView();
        }

        /// <summary>
        /// Recycles and clears both popups, so a later refresh creates new ones.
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

            return true;
        }

        /// <summary>
        /// Hides the popups without recycling them, so UpdateView can show them again.
        /// </summary>
        protected override void HideUI()
        {
            _markPopup?.SetVisible(false);
            _countdownPopup?.SetVisible(false);
        }

        /// <summary>
        /// After the goods is moved, UpdateView places the popups at the new tile position.
        /// </summary>
        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await UpdateView();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        /// <summary>
        /// Chooses between finishing at once and offering the finish-early dialog; takeTime is a
        /// configured threshold, and when the remaining time is at most that, the build completes
        /// without a dialog. Example: start 1000, BuildTime 600 and server 1500 leave 100, so with
        /// takeTime 120 BuildComplete runs directly.
        /// </summary>
        private async UniTask OpenCompleteImmediately()
        {
            var takeTime = FunctionUtils.GetIntValue(AnalyzeType.StopWorkConsumeTime);
            var netWorkStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var needBuildTime = Entity.GetIntProperty(GoodsDef.BuildTime);
            var buildTimeStamp = Entity.GetLongProperty(GoodsDef.BuildStartTimeStamp);
            if (buildTimeStamp + needBuildTime - netWorkStamp <= takeTime)
            {
                _goodsModule.BuildComplete(Entity);
                _countdownPopup?.SetVisible(false);
                return;
            }

            // The dialog is tied to this view's destroy token, and its callbacks are attached only
            // if it was created.
            var popup = await CreateTopView<CompleteImmediately>(GetDestroyCancellationToken(), Entity);
            popup?.SetStopCallBack(StopWorking);
            popup?.SetCompleteCallBack(CompleteWorking);
            popup?.SetPlayAdCallback(OnAdPlayingFinish);
        }

        /// <summary>
        /// Stops the build through the module; if the module refuses, nothing on screen changes. On
        /// success the countdown is recycled and Refresh reruns UpdateView.
        /// </summary>
        private async UniTaskVoid StopWorking()
        {
            if (!_goodsModule.StopFellingOrBuilding(Entity))
            {
                return;
            }

            _countdownPopup?.Recycle();
            await Refresh();
        }

        /// <summary>
        /// Completes the build and hides the countdown; the awaited completed task only gives the
        /// async method something to await.
        /// </summary>
        private async UniTaskVoid CompleteWorking()
        {
            _goodsModule.BuildComplete(Entity);
            _countdownPopup?.SetVisible(false);
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Finishes the build once its time has passed: it returns false if no build has started
        /// (stamp at most 0) or if server time is still before start plus BuildTime; otherwise it
        /// calls BuildComplete and returns true.
        /// </summary>
        public bool CompletedImmediately()
        {
            var buildTimeStamp = Entity.GetLongProperty(GoodsDef.BuildStartTimeStamp);
            var needBuildTime = Entity.GetIntProperty(GoodsDef.BuildTime);
            var serverTime = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (buildTimeStamp <= 0)
            {
                return false;
            }

            if (serverTime < needBuildTime + buildTimeStamp)
            {
                return false;
            }

            _goodsModule.BuildComplete(Entity);
            return true;
        }

        /// <summary>
        /// Applies an ad time reward by shortening BuildTime, which moves the end moment earlier;
        /// for example, BuildTime 600 with subTime 200 leaves 400. The countdown animates the cut,
        /// and after a one-second delay tied to the destroy token it plays its work-complete step.
        /// </summary>
        private async UniTaskVoid OnAdPlayingFinish(int subTime)
        {
            var needBuildTime = Entity.GetIntProperty(GoodsDef.BuildTime);
            _countdownPopup?.PlayTimeReduceAnimation(subTime);

            Entity.SetIntProperty(GoodsDef.BuildTime, needBuildTime - subTime);
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            _countdownPopup?.CraftsmenWorkComplete();
        }
    }
}
