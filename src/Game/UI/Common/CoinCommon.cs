using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using System;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.UI;
using Game.Network;
using DG.Tweening;
using UnityEngine.UI;

namespace Hotfix.Game.UI.Common
{
    /// <summary>
    /// Shows one resource count with an animated number and, for energy or workers, a countdown to
    /// the next change.
    /// </summary>
    [Asset("Assets/Bundles/UI/UICommon/Coins/Prefabs/CoinComm.prefab")]
    public class CoinCommon : UIItem
    {
        private readonly PlayerModule _playerModule = Views.View.GetModule<PlayerModule>();
        protected readonly SceneModule SceneModule = Views.View.GetModule<SceneModule>();
        protected ResourceType _resourceType;
        private Hotfix.Engine.Base.Timer.Timer _timer;
        private long _endTime;
        /// <summary>
        /// Gold and Diamond above this value change to the smaller font so the number still fits.
        /// </summary>
        private const int ValueLimit = 9999999;
        private const int NormalFontSize = 32;
        private const int SmallFontSize = 20;

        [GameObject("Progress")]
        public GameObject Progress;
        [GameObject("CutTimeBg")]
        public GameObject CutTimeBg;
        [GameObject("Progress/Selected")]
        public GameObject ProgressSelected;

        [Component("Progress/Icon")]
        public UIImage Icon;
        [Component("Progress/Number")]
        public UIText Number;
        [Component("CutTimeBg")]
        public UIButton ButtonTime;
        [Component("CutTimeBg/TimeVal")]
        public UIText TimeVal;
        private INetworkManager _networkManager;
        private GameObject _unlimitedObj;
        private UISlider _powerSlider;
        private Tween _tween;
        private int _curValue;
        private int _preNum;
        private const float SmallScaleChange = 1f;
        private const float BigScaleChange = 1.3f;
        /// <summary>
        /// The context must be a boxed ResourceType; anything else throws on the cast. The energy
        /// slider and the unlimited marker are looked up only for Power.
        /// </summary>
        public override async UniTask<bool> Open(object? context = null)
        {
            await base.Open(context);
            _resourceType = (ResourceType)context!;
            if (_resourceType == ResourceType.Power)
            {
                _powerSlider = Progress.GetComponent<UISlider>();
                if (_unlimitedObj == null)
                {
                    var tran = Number.transform.Find("TextUnlimited");
                    _unlimitedObj = tran.gameObject;
                }
            }

            _networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();
            // The count is filled in before StartTimer, which may refresh it again for workers.
            RefreshResourcesCount();
            StartTimer();
            return true;
        }

        /// <summary>
        /// Stops the timer and both tweens so no callback touches the view after it closes.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            _timer?.Cancel();
            _timer = null;
            Icon.transform.DOKill();
            _tween.Kill();
            return true;
        }

        public void BindingResources(ResourceType resourceType)
        {
            _resourceType = resourceType;
            RefreshResourcesCount();
        }

        /// <summary>
        /// Counts from the last shown value (_preNum) up to the target over 0.5s while the icon
        /// scales up. The final value is set again on completion because tween steps may not land
        /// exactly on it.
        /// </summary>
        private void DoIncrease(Action<int> doFun, int target)
        {
            Icon.transform.DOScale(Vector3.one * BigScaleChange, 0.25f);
            // Stores only the newest tween; a tween already running keeps going, and only the last
            // one is killed on close.
            _tween = DOTween.To(() => _preNum, x =>
            {
                doFun.Invoke(x);
            }, target, 0.5f);
            _tween.OnComplete(() =>
            {
                _preNum = target;
                doFun.Invoke(target);
                Icon.transform.DOScale(Vector3.one * SmallScaleChange, 0.25f);
                if (_resourceType != ResourceType.Diamond && _resourceType != ResourceType.Gold)
                {
                    return;
                }
                // For example, 12,345,678 is above 9,999,999, so it uses font size 20. Values at
                // or below the limit go back to size 32.
                if (target <= ValueLimit && Number.fontSize != NormalFontSize)
                {
                    Number.fontSize = NormalFontSize;
                }
                else if (target > ValueLimit && Number.fontSize != SmallFontSize)
                {
                    Number.fontSize = SmallFontSize;
                }
            });
        }

        private void CommonDo(int curNum)
        {
            Number.text = curNum.ToString();
        }

        private void PowerDo(int curNum)
        {
            // The maximum is read on every step, so a raised cap shows while the count animates.
            var max = SceneModule.GetCurrentPowerMax();
            _powerSlider.maxValue = max;
            _powerSlider.value = curNum;
            // Energy above the cap is shown in highlight colour. For example, 120 with max 100
            // shows "120" coloured, then "/100".
            Number.text = $"{(curNum > max ? $"<color=#8EEC38>{curNum}</color>" : $"{curNum}")}/{max}";
        }

        /// <summary>
        /// 刷新资源显示
        /// </summary>
        public void RefreshResourcesCount()
        {
            switch (_resourceType)
            {
                case ResourceType.Gold:
                    _curValue = _playerModule.Gold;
                    DoIncrease(CommonDo, _curValue);
                    break;
                case ResourceType.Diamond:
                    _curValue = _playerModule.Diamond;
                    DoIncrease(CommonDo, _curValue);
                    break;
                case ResourceType.TicketLow:
                    DoIncrease(CommonDo, SceneModule.CurrentTicketLow);
                    break;
                case ResourceType.TicketMiddle:
                    DoIncrease(CommonDo, SceneModule.CurrentTicketMiddle);
                    break;
                case ResourceType.TicketHigh:
                    DoIncrease(CommonDo, SceneModule.CurrentTicketHigh);
                    break;
                case ResourceType.Power:
                    // While unlimited energy is active, the count is hidden and the slider is
                    // shown full.
                    long expireTime = SceneModule.UnlimitedPowerExpireTime;
                    if (expireTime > 0 && expireTime > _networkManager.GetGameServerStamp())
                    {
                        Number.text = "";
                        _powerSlider.maxValue = 1;
                        _powerSlider.value = 1;
                        _unlimitedObj.SetActive(true);
                    }
                    else
                    {
                        _unlimitedObj.SetActive(false);
                        DoIncrease(PowerDo, SceneModule.CurrentPower);
                    }
                    break;
                case ResourceType.Worker:
                    var workFreeCounts = SceneModule.GetCurrentSceneFreeWorkerCount();
                    var workCounts = SceneModule.CurrentWorker;
                    // While the hire timer runs (ButtonTime is selected), the total is tinted to
                    // show the extra worker.
                    Number.text = ButtonTime.Selected ? $"{workFreeCounts}/<color=\"#A5DEF7\">{workCounts}</color>" : $"{workFreeCounts}/{workCounts}";
                    break;
                case ResourceType.Key:
                    DoIncrease(CommonDo, SceneModule.CurrentKey);
                    break;
                case ResourceType.Exp:
                    // Exp shows nothing, but it must not reach the default case, which throws.
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 资源数量增加时的刷新表现，区别于减少
        /// </summary>
        /// <param name="ctx"></param>
        public void RefreshResourcesCount(ResourceAddedEventContext ctx)
        {
            var resourceTypeID = ctx.ResourceType;
            // Gold and Diamond add the delta to the cached value instead of reading it again, so
            // the count animates from the old total. Other types read the module again.
            if (resourceTypeID is ResourceType.Gold or ResourceType.Diamond)
            {
                _curValue += ctx.DeltaValue;
                DoIncrease(CommonDo, _curValue);
            }
            else
            {
                RefreshResourcesCount();
            }
        }

        /// <summary>
        /// Sets _endTime to the next moment worth counting down to. Zero means there is nothing to
        /// show.
        /// </summary>
        private void CalcCountDownTime()
        {
            var currentServerTime = _networkManager.GetGameServerStamp();
            if (_resourceType == ResourceType.Power)
            {
                // Unlimited energy takes priority and counts down to when it expires.
                long endTime = SceneModule.UnlimitedPowerExpireTime;
                if (endTime > 0 && endTime > currentServerTime)
                {
                    _endTime = endTime;
                    return;
                }

                var max = SceneModule.GetCurrentPowerMax();
                if (SceneModule.CurrentPower >= max)
                {
                    _endTime = 0;
                    return;
                }

                var interval = SceneModule.GetCurrentPowerRecoverInterval();
                // The next energy point arrives one interval after the last one, for example last
                // 1000 plus 300 gives 1300.
                _endTime = SceneModule.LastPowerRecoverTime + interval;
            }
            else if (_resourceType == ResourceType.Worker)
            {
                // Refreshes the worker count first so the tint matches the current timer state.
                RefreshResourcesCount();
                if (SceneModule.CurrentScene.ContainsBuyWorker(out _endTime) && _endTime > currentServerTime)
                {
                    return;
                }

                _endTime = 0;
            }
        }

        private void UpdateTimer()
        {
            var currentServerTime = _networkManager.GetGameServerStamp();
            if (_resourceType == ResourceType.Power)
            {
                //体力刷新倒计时暂停的话，重新计算时间
                CalcCountDownTime();
                if (_endTime == 0)
                {
                    _timer?.Cancel();
                    TimerCancelAction();
                    return;
                }
                TimeVal.text = TimeFormatUtils.TimeStampFormat(_endTime - currentServerTime);
                return;
            }

            if (currentServerTime >= _endTime)
            {
                _timer?.Cancel();
                TimerCancelAction();
                return;
            }

            TimeVal.text = _resourceType == ResourceType.Worker ? TimeFormatUtils.TimeStampFormatNormal(_endTime - currentServerTime) : TimeFormatUtils.TimeStampFormat(_endTime - currentServerTime);
        }

        private void StartTimer()
        {
            CalcCountDownTime();
            // Stops when the end time is zero or already past. Otherwise it shows the time at once
            // and then ticks every second.
            var currentServerTime = _networkManager.GetGameServerStamp();
            if (currentServerTime >= _endTime)
            {
                _timer?.Cancel();
                TimerCancelAction();
                return;
            }

            // Cancels any earlier timer so two never run at the same time.
            _timer?.Cancel();
            UpdateTimer();
            _timer = AttachTimer(1, UpdateTimer);
            SetTimeUiState(true);
        }

        private void SetTimeUiState(bool isShow)
        {
            CutTimeBg.SetActive(isShow);
            if (_resourceType == ResourceType.Worker)
            {
                ProgressSelected.SetActive(isShow);
                ButtonTime.Selected = isShow;
            }
        }

        private void TimerCancelAction()
        {
            SetTimeUiState(false);
            if (_resourceType == ResourceType.Worker)
            {
                // When the worker timer ends, expired hired workers are cleared before the count
                // is shown again.
                SceneModule.CheckExpireWorker();
                RefreshResourcesCount();
            }
        }

        [Event(global::Game.Constant.EventIdDef.ResourcesAddRefresh)]
        public void ResourcesAddRefresh(IEvent e)
        {
            var addCtx = (ResourceAddedEventContext)e.GetContext();
            // Each bar listens to every resource event but handles only its own type.
            if (addCtx.ResourceType != _resourceType) return;
            RefreshResourcesCount(addCtx);
            StartTimer();
        }

        [Event(global::Game.Constant.EventIdDef.ResourcesSubRefresh)]
        public void ResourcesSubRefresh(IEvent e)
        {
            var subCtx = (ResourceConsumedEventContext)e.GetContext();
            if (subCtx.ResourceType != _resourceType) return;
            RefreshResourcesCount();
            StartTimer();
        }

        [Event(global::Game.Constant.EventIdDef.WorkerResourcesRefresh)]
        public void WorkerResourcesRefresh(IEvent e)
        {
            if (_resourceType != ResourceType.Worker) return;
            RefreshResourcesCount();
            StartTimer();
        }

        [Event(global::Game.Constant.EventIdDef.RefreshUnlimitedPower)]
        public async UniTaskVoid OnUseUnlimitedPower(IEvent e)
        {
            if (_resourceType != ResourceType.Power) return;
            var context = e.GetContext();
            // An int context is used as a delay in milliseconds before refreshing, so the display
            // waits for that long first.
            if (context is int currentPower)
            {
                if (currentPower > 0)
                {
                    await UniTask.Delay(currentPower, delayTiming:PlayerLoopTiming.Update, cancellationToken:GetDestroyCancellationToken());
                }
            }
            // The view may be destroyed during the delay; in that case it stops here.
            if (GameObject == null) return;
            RefreshResourcesCount();
            // Clears the old end time so StartTimer recalculates it for the new energy state.
            _endTime = 0;
            StartTimer();
        }
    }
}
