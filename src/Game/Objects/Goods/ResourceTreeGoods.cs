/*
 * Drives the view of a resource tree that is chopped over time. Its state comes from entity
 * properties in a fixed priority: pending drop items first, then a next-stage item (HasNext), then
 * felling in progress (BeginTime > 0), else idle. UpdateView picks one of four Deal* handlers by
 * that order, and OnClick branches the same way. While felling, a one-second timer compares the
 * server stamp with an arrival time derived from BeginTime and TimeRound, and asks GoodsModule to
 * complete the felling once it is reached. Popups are created on first use and reused, while
 * worker effects come from shared ViewPools. OnRefresh, MovingComplete and drop claiming all
 * re-run UpdateView.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Objects.Effects;
using Hotfix.Game.UI;
using Hotfix.Game.UI.CompleteImmediately;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Objects.Goods
{
    /// <summary>
    /// 资源树 家具
    /// </summary>
    public class ResourceTreeGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private GridSliderPopup _gridSliderPopup;
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private WorkerCountDownPopup _workerCountDownPopup;
        private GoodsShowDropPopup _goodsShowDropPopup;
        private NextGoodsShowPopup _nextGoodsShowPopup;
        private ActivityWorkEffect _activityWorkEffect;
        private NormalWorkerEffect _normalWorkerEffect;
        /// <summary>
        /// A TimeRound of this value or less counts as a free round: the timer then waits only
        /// FreeTime past BeginTime instead of the full round.
        /// </summary>
        private const int FreeTime = 3;
        private GuideTipArrowPopup _guideTipArrowPopup;

        /// <summary>
        /// Cancelled and replaced on every StartTimer, and cancelled in OnClose.
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Branches follow UpdateView's priority. Drop claiming, next-stage spawning and the
        /// in-progress case each return early, so only an idle, activated tree reaches the felling
        /// popup.
        /// </summary>
        public override async UniTask OnClick()
        {
            await base.OnClick();
            //未激活
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            //是否可领取掉落物
            if (IsShowDrop())
            {
                await OnClickDrop();
                return;
            }

            //是否存放下一阶段物品
            if (IsShowNextGoods())
            {
                _nextGoodsShowPopup?.SetVisible(false);
                _goodsModule.DestroyCurrentEntityAndCreateNextGoods(Entity);
                return;
            }

            //是否正在砍伐
            if (IsFellingTree())
            {
                // While felling, a TimeRound above 3 opens the complete-immediately flow; shorter
                // rounds ignore the click.
                if (Entity.GetIntProperty(PropertyID.TimeRound) > 3)
                {
                    await OpenCompleteImmediately();
                }

                return;
            }


            // The slider and guide arrow are hidden so they are not shown together with the
            // felling popup in UIObjectHigh.
            _gridSliderPopup?.SetVisible(false);
            var fellingTreePopup = await CreateSubView<FellingTreePopup>(UIObjectHigh, Entity);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            fellingTreePopup.SetPanelPosition(worldPos, GoodsDef.PopupOffset);
            _guideTipArrowPopup?.SetVisible(false);
            fellingTreePopup.SetFellingCallBack(OnFellingTree);
        }
        
        /// <summary>
        /// Plays the fell sound and hands the entity to FellingResourcesTree; nothing is awaited,
        /// so it returns a completed task.
        /// </summary>
        public UniTask OnFellingTree(ObResourcesContext currentFellingInfo)
        {
            PlaySoundById(SoundIdDef.Fell, false);
            _goodsModule.FellingResourcesTree(Entity);
            return UniTask.CompletedTask;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            return await UpdateView();
        }

        private async UniTask OnClickDrop()
        {
            // The entity itself is passed as the third argument. On false the drops stay: their
            // popup is refreshed and the ID_NO_SPACE notice shown.
            var dropResult = _goodsModule.DropGoods(Entity.Location, Entity.DropItems, Entity);
            if (dropResult)
            {
                await ClaimedDropGoodsCallBack();
                _goodsShowDropPopup?.SetVisible(false);
            }
            else
            {
                if (_goodsShowDropPopup != null)
                {
                    await _goodsShowDropPopup.Refresh();
                }

                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
            }
        }

        private bool IsShowDrop()
        {
            return Entity.DropItems != null && !Entity.DropItems.IsEmpty();
        }

        //是否有下一阶段物品
        private bool IsShowNextGoods()
        {
            // Drops take precedence: with any drop items present this is false even when HasNext
            // is set.
            if (IsShowDrop())
            {
                return false;
            }

            var hasNext = Entity.GetBooleanProperty(PropertyID.HasNext);
            return hasNext;
        }

        private bool IsFellingTree()
        {
            // Felling means BeginTime > 0 with no drops and no next-stage item. For example,
            // BeginTime 1000 with empty drops and HasNext false gives true.
            var isGetReward = IsShowDrop();
            var hasNext = IsShowNextGoods();

            var startTime = Entity.GetLongProperty(PropertyID.BeginTime);
            var isWorking = !isGetReward && !hasNext && startTime > 0;
            return isWorking;
        }

        private async UniTask<bool> UpdateView()
        {
            // The four state popups are hidden first; a non-interactive entity stays with
            // everything hidden.
            _gridSliderPopup?.SetVisible(false);
            _workerCountDownPopup?.SetVisible(false);
            _goodsShowDropPopup?.SetVisible(false);
            _nextGoodsShowPopup?.SetVisible(false);
            if (!Entity.Interactive())
            {
                return true;
            }

            //开启计时器
            StartTimer();

            var limitNumber = Entity.GetIntProperty(PropertyID.DailyExtLimit);
            if (limitNumber <= 0)
            {
                return true;
            }

            await OpenArrowTipsPopup();
            // Exactly one handler runs, with the same precedence as IsShowDrop, IsShowNextGoods
            // and IsFellingTree.
            if (IsShowDrop())
            {
                await DealResourceTreeFelledState();
            }
            else if (IsShowNextGoods())
            {
                await DealNoDropShowNextGoods();
            }
            else if (IsFellingTree())
            {
                await DealResourceTreeFellingState();
            }
            else
            {
                await DealResourceTreeNoFellState();
            }

            return true;
        }

        private async UniTask OpenArrowTipsPopup()
        {
            if (!IsShowGuideTipArrow())
            {
                return;
            }

            if (null == _guideTipArrowPopup)
            {
                _guideTipArrowPopup =
                    await CreateSubView<GuideTipArrowPopup>(UIObject, Entity);
            }

            _guideTipArrowPopup.SetVisible(true);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The arrow sits 50 units higher than the standard popup offset.
            var offset = new Vector2(GoodsDef.PopupOffset.x, (GoodsDef.PopupOffset.y + 50));
            _guideTipArrowPopup.SetPanelPosition(worldPos, offset);
        }

        //判断是否显示引导箭头
        private bool IsShowGuideTipArrow()
        {
            // The arrow is shown only for a Normal tree with no drops and a positive daily limit;
            // GuideTipsActionModule makes the final decision for the resource-tree type.
            var state = Entity.State;
            if (state != GoodsState.Normal)
            {
                return false;
            }

            //有掉落
            if (IsShowDrop())
            {
                return false;
            }

            var limitNumber = Entity.GetIntProperty(PropertyID.DailyExtLimit);
            if (limitNumber <= 0)
            {
                return false;
            }

            return GetModule<GuideTipsActionModule>().IsShowArrowTips(ResourcesTypeDef.ResourcesTree);
        }

        private async UniTask DealResourceTreeNoFellState()
        {
            var limitNumber = Entity.GetIntProperty(PropertyID.DailyExtLimit);
            if (limitNumber <= 0)
            {
                _gridSliderPopup?.SetVisible(false);
                return;
            }

            if (null == _gridSliderPopup)
            {
                _gridSliderPopup =
                    await CreateSubView<GridSliderPopup>(UIObject, Entity);
            }

            // Visible for test accounts, or while DailyExtLimit is below DailyCycleLimit (2 of 5
            // shows it, 5 of 5 hides it). The popup is still created, positioned and updated when
            // hidden.
            var isShow = IsShowSlider();
            _gridSliderPopup.SetVisible(isShow);
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            var offset = new Vector2(GoodsDef.CenterOffset.x, (GoodsDef.CenterOffset.y + 50));
            _gridSliderPopup.SetPanelPosition(worldPos, offset);
            await _gridSliderPopup.UpdateView();
        }

        /// <summary>
        /// Shows and positions the countdown popup, then attaches a worker effect. Scene ids 4 and
        /// above use the activity effect; lower ids use the normal one.
        /// </summary>
        private async UniTask DealResourceTreeFellingState()
        {
            if (_workerCountDownPopup == null)
            {
                _workerCountDownPopup =
                    await CreateSubView<WorkerCountDownPopup>(UIObject, Entity);
            }

            _gridSliderPopup?.SetVisible(false);
            if (_workerCountDownPopup == null)
            {
                return;
            }

            _workerCountDownPopup.SetVisible(true);
            _workerCountDownPopup?.OnFreeButtonClick(OnFreeButtonClick);
            _workerCountDownPopup.UpdateView();
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _workerCountDownPopup.SetPanelPosition(worldPos, GoodsDef.CenterOffset);
            if (_sceneModule.CurrentSceneId >= 4)
            {
                await ActivityWorkStart();
            }
            else
            {
                await WorkerStart();
            }
        }

        private async UniTask WorkerStart()
        {
            // Returns when an effect is already attached, so repeated UpdateView calls during
            // felling do not stack effects.
            if (_normalWorkerEffect != null)
            {
                return;
            }

            _normalWorkerEffect = await ViewPool<NormalWorkerEffect>.Shared.Dequeue();
            _normalWorkerEffect.PlaceToParent(Transform, false);
            _normalWorkerEffect.Start();
            _guideTipArrowPopup?.SetVisible(false);
        }

        private async UniTask ActivityWorkStart()
        {
            if (_activityWorkEffect != null)
            {
                return;
            }

            _activityWorkEffect = await ViewPool<ActivityWorkEffect>.Shared.Dequeue();
            _activityWorkEffect.PlaceToParent(Transform, false);
            _activityWorkEffect.Start();
            _guideTipArrowPopup?.SetVisible(false);
        }

        private async UniTask StopWorkEffect()
        {
            // Each present effect is stopped and returned to its pool, leaving its field null. The
            // normal effect's Stop is awaited; the activity effect's Stop is not.
            if (_normalWorkerEffect)
            {
                await _normalWorkerEffect.Stop();
                WorkerRecycle();
            }

            if (_activityWorkEffect)
            {
                _activityWorkEffect.Stop();
                WorkEffectRecycle();
            }
        }

        private async UniTask DealNoDropShowNextGoods()
        {
            if (null == _nextGoodsShowPopup)
            {
                _nextGoodsShowPopup =
                    await CreateSubView<NextGoodsShowPopup>(UIObject, Entity);
                // The reward click only hides this popup; the next item itself is spawned by
                // OnClick through DestroyCurrentEntityAndCreateNextGoods.
                _nextGoodsShowPopup.SetGoodsRewardClickHandle(OnNextGoodsGetCallBack);
            }

           
            _guideTipArrowPopup?.SetVisible(false);
            _nextGoodsShowPopup?.SetVisible(true);
            if (_nextGoodsShowPopup != null)
            {
                await _nextGoodsShowPopup.UpdateView();
                var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
                _nextGoodsShowPopup.SetPanelPosition(worldPos, GoodsDef.PopupOffset);
            }

            // Worker effects are stopped because this state excludes felling.
            await StopWorkEffect();
        }

        private async UniTask DealResourceTreeFelledState()
        {
            if (null == _goodsShowDropPopup)
            {
                _goodsShowDropPopup =
                    await CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                // A claim from the popup goes through ClaimedDropGoodsCallBack, the same as a
                // successful click.
                _goodsShowDropPopup.SetClientClaimedHandle(ClaimedDropGoodsCallBack);
            }
            _goodsShowDropPopup.SetVisible(true);
            await _goodsShowDropPopup.Refresh();
            var worldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _goodsShowDropPopup.SetPanelPosition(worldPos, GoodsDef.PopupOffset);
            await StopWorkEffect();
        }

        protected override void HideUI()
        {
            _gridSliderPopup?.SetVisible(false);
            // The slider is hidden with SetVisible and the other popups with SetActive.
            _goodsShowDropPopup?.SetActive(false);
            _workerCountDownPopup?.SetActive(false);
            _nextGoodsShowPopup?.SetActive(false);
            _guideTipArrowPopup?.SetActive(false);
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

        protected override bool OnClose()
        {
            // Each popup is recycled and nulled, the timer is cancelled and the normal worker
            // effect is returned to its pool.
            base.OnClose();
            if (_gridSliderPopup != null)
            {
                _gridSliderPopup.Recycle();
            }

            _gridSliderPopup = null;
            if (_goodsShowDropPopup != null)
            {
                _goodsShowDropPopup.Recycle();
            }

            _goodsShowDropPopup = null;
            if (_workerCountDownPopup != null)
            {
                _workerCountDownPopup.Recycle();
            }

            _workerCountDownPopup = null;
            if (_nextGoodsShowPopup != null)
            {
                _nextGoodsShowPopup.Recycle();
            }

            _nextGoodsShowPopup = null;
            _guideTipArrowPopup?.Recycle();
            _timer?.Cancel();
            _timer = null;
            WorkerRecycle();
            return true;
        }

        private void WorkerRecycle()
        {
            if (_normalWorkerEffect == null)
            {
                return;
            }

            ViewPool<NormalWorkerEffect>.Shared.Enqueue(_normalWorkerEffect);
            _normalWorkerEffect = null;
        }

        private void WorkEffectRecycle()
        {
            if (_activityWorkEffect == null)
            {
                return;
            }

            ViewPool<ActivityWorkEffect>.Shared.Enqueue(_activityWorkEffect);
            _activityWorkEffect = null;
        }


        private async UniTask ClaimedDropGoodsCallBack()
        {
            // Marks the drops claimed in GoodsModule, then redraws directly through UpdateView.
            _goodsModule.FellingResourcesRewardClaimed(Entity);
            await UpdateView();
        }

        private void OnNextGoodsGetCallBack()
        {
            if (null == _nextGoodsShowPopup)
            {
                return;
            }

            _nextGoodsShowPopup.SetVisible(false);
        }

        private async UniTask OpenCompleteImmediately()
        {
            var chopCountDown = FunctionUtils.GetIntValue(WorldTimeDef.ChopInterval);
            var stamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var timeRound = Entity.GetIntProperty(PropertyID.TimeRound);
            // Remaining time is BeginTime + TimeRound - server stamp. At or below the ChopInterval
            // setting, felling completes with no popup: begin 1000, round 60, stamp 1055 and
            // interval 10 give 5 ≤ 10, so it completes.
            if (Entity.GetLongProperty(PropertyID.BeginTime) + timeRound - stamp <= chopCountDown)
            {
                _goodsModule.FellingResourcesComplete(Entity);
                _workerCountDownPopup?.SetVisible(false);
                return;
            }

            // Otherwise the top-level complete-immediately view opens, with stop, complete and ad
            // callbacks wired below.
            var immediatelyPopup =
                await CreateTopView<CompleteImmediately>(GetDestroyCancellationToken(), Entity);
            immediatelyPopup?.SetStopCallBack(StopWorking);
            immediatelyPopup?.SetCompleteCallBack(CompleteWorking);
            immediatelyPopup?.SetPlayAdCallback(OnAdPlayingFinish);
        }

        private async UniTaskVoid StopWorking()
        {
            // The timer is cancelled first. If StopFellingOrBuilding returns false, the view is
            // left unchanged and no timer runs until the next StartTimer.
            _timer?.Cancel();
            if (!_goodsModule.StopFellingOrBuilding(Entity))
            {
                return;
            }

            _workerCountDownPopup?.SetVisible(false);
            await StopWorkEffect();
            await Refresh();
        }

        private async UniTaskVoid CompleteWorking()
        {
            _goodsModule.FellingResourcesComplete(Entity);
            // A zero-length delay yields one Update frame before the countdown is hidden and the
            // effect stopped.
            await UniTask.Delay(0, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            _workerCountDownPopup?.SetVisible(false);
            await StopWorkEffect();
        }

        private bool IsShowSlider()
        {
            var isTestAccount = Entity.GetBooleanProperty(PropertyID.TestUser);
            if (isTestAccount)
            {
                return true;
            }

            var maxExtLimit = Entity.GetIntProperty(PropertyID.DailyCycleLimit);
            return Entity.GetIntProperty(PropertyID.DailyExtLimit) < maxExtLimit;
        }

        private void StartTimer()
        {
            // Any previous timer is cancelled first, so at most one is ever registered.
            _timer?.Cancel();
            if (!IsFellingTree())
            {
                return;
            }

            var startTime = Entity.GetLongProperty(PropertyID.BeginTime);
            var roundNumber = Entity.GetIntProperty(PropertyID.TimeRound);
            // && binds tighter than ||, so this is (startTime > 0 && round == 0) || round <=
            // FreeTime. A round of 0 already satisfies the second test.
            var isFirst = startTime > 0 && roundNumber == 0 || roundNumber <= FreeTime;
            // Arrival is BeginTime + FreeTime for free rounds, else BeginTime + TimeRound: begin
            // 1000 with round 60 gives 1060, and round 2 gives 1003.
            var arriveTime = startTime + (isFirst ? FreeTime : roundNumber);
            var stamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // If arrival has already passed, felling completes at once unless drops are already
            // pending; no timer is registered in either case.
            if (stamp >= arriveTime)
            {
                if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
                {
                    return;
                }

                _goodsModule.FellingResourcesComplete(Entity);
                return;
            }

            // Registers a one-second timer that runs UpdateTimer, which cancels it once arrival is
            // reached.
            _timer = Timer.Register(
                1f,
                UpdateTimer,
                null,
                true,
                false
            );
        }

        private void UpdateTimer()
        {
            // Properties are re-read on each tick, so a reduced TimeRound from an ad takes effect
            // on the next check.
            var startTime = Entity.GetLongProperty(PropertyID.BeginTime);
            var roundNumber = Entity.GetIntProperty(PropertyID.TimeRound);
            var isFirst = startTime > 0 && roundNumber == 0 || roundNumber <= FreeTime;
            var arriveTime = startTime + (isFirst ? FreeTime : roundNumber);
            var stamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (stamp< arriveTime)
            {
                return;
            }
            _timer?.Cancel();
            FellingComplete();
        }

        public void FellingComplete()
        {
            // Checked independently of the timer. When more than ChopInterval remains, completion
            // is refused with a warning; when drops are already pending, it is skipped.
            var startTime = Entity.GetLongProperty(PropertyID.BeginTime);
            var timeRound = Entity.GetIntProperty(PropertyID.TimeRound);
            var stamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var chopCountDown = FunctionUtils.GetIntValue(WorldTimeDef.ChopInterval);
            if (startTime + timeRound - stamp > chopCountDown)
            {
                Logger.Warning(LogTagDef.View, "Felling Tree Not Can Complete!! time Not Arrive");
                return;
            }

            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                return;
            }

            _goodsModule.FellingResourcesComplete(Entity);
        }

        public void OnFreeButtonClick()
        {
            // Free-button path from the countdown popup. If FellingComplete refuses, the timer
            // stays cancelled.
            _timer?.Cancel();
            FellingComplete();
        }

        private async UniTaskVoid OnAdPlayingFinish(int subTime)
        {
            // TimeRound is reduced locally by subTime (60 - 20 = 40), which moves arrival earlier
            // for UpdateTimer. The reduce animation gets one second before TimeReduceComplete.
            var limitTime = Entity.GetIntProperty(PropertyID.TimeRound);
            _workerCountDownPopup?.PlayTimeReduceAnimation(subTime);
            Entity.SetIntProperty(PropertyID.TimeRound, limitTime - subTime);
            await UniTask.Delay(1000, false, PlayerLoopTiming.Update,
                GetDestroyCancellationToken());
            _workerCountDownPopup?.TimeReduceComplete();
        }
    }
}
