/*
 * Drives one activity entry in the activity list, showing either its progress bar and countdown or
 * a waiting state. OnOpen stores the ActivityObj passed as context, and Init then sets up the
 * visuals, the badge and the countdown timer. Init runs again after a click opens a panel and when
 * the countdown reaches zero. RefreshState then moves the activity to its next state, and an
 * activity that is over is replaced and this item recycled. Progress events update the bar,
 * animating it when more award tiers remain. OnClose stops the timer and all tweens.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game.Constant;
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Common.Badge;
using System;
using System.Collections.Generic;
using Game.Network;
using Hotfix.Engine;
using UnityEngine;
using vFrame.UI;
using Debug = UnityEngine.Debug;

namespace Hotfix.Game.UI.Activity
{
    public class ActivityContent : UIItem
    {
        private readonly INetworkManager _network = Singleton<HotfixApp>.Instance().GetNetworkManager();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();

        [GameObject("ImageBG/NormalContent")] public GameObject NormalContent;
        [GameObject("ImageBG/WaitingContent")] public GameObject WaitingContent;
        [GameObject("BadgeBG")] public GameObject Effect;

        [Component("ImageBG/TimeBG")] public UIImage TimeBG;
        [Component("ImageBG/TimeBG/TimeContent/Text")] public UIText TimeText;
        [Component("ImageBG/NormalContent/ProgressBG/NeedItem")] public UIImage NeedItemImage;

        [SubView("Badge")] public BadgeViewV1 Badge;

        [Component("ImageBG/NormalContent/ProgressBG")]
        public RectTransform ProgressBg;

        [Component("ImageBG/NormalContent/ProgressBG/Progress")]
        public RectTransform MainProgress;

        [Component("ImageBG/NormalContent/ProgressBG/ProgressNum")]
        public UIText ProgressNum;

        [GameObject("ImageBG/NormalContent/ProgressBG/ProgressDots/Dot${range}/Active", 1, 10)]
        public List<GameObject> ProgressDots;

        [Component("ImageBG")] public Animation ClickAnimation;
        [GameObject("EFF_TuBiaolizi")] public GameObject EffIdleObj;

        private const string ActivityPrefabDir = "Assets/Bundles/UI/UIView/Activity/Prefabs/";

        /// <summary>
        /// Horizontal inset of the progress fill: the fill starts 15 units into the background, and
        /// the same 15 is taken off the width it may use.
        /// </summary>
        private readonly Vector2 _offset = new Vector2(15f, 0f);
        private static readonly SceneModule SceneModule = GetModule<SceneModule>();
        private ActivityObj _curActivity;
        /// <summary>
        /// Last progress value shown on the bar. It is the start value of the next tween and is
        /// updated by the tween as it runs.
        /// </summary>
        private float _preProgress;
        private Tween _tween;

        private long _endTime;
        private Timer _timer;

        private UIPanel _mainPanel;

        /// <summary>
        /// Scale the item returns to when the progress tween completes; BigScaleChange is the scale
        /// it grows to while the tween runs.
        /// </summary>
        private const float SmallScaleChange = 0.8f;
        private const float BigScaleChange = 0.9f;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be an ActivityObj; the cast throws for any other type.
            var data = (ActivityObj)context;
            _curActivity = data;
            Init();
            return base.OnOpen(context);
        }

        //第一次进入/活动状态改变/关闭活动界面
        private void Init()
        {
            // Order matters only loosely here: visuals first, then the badge, then the timer.
            // TimeStartSever may recycle this item when the activity has no valid end time.
            InitSet();
            SetBadgeContexts();
            TimeStartSever();
        }

        private void InitSet()
        {
            if (_curActivity.State == ActivityStateType.Open)
            {
                WaitingContent.SetActive(false);
                NormalContent.SetActive(true);
                // Order, currency-converter, crop and grow-fund entries have no progress bar and
                // show the idle effect instead. Grow fund also hides the countdown. Every other
                // type gets the progress bar.
                switch (_curActivity.ActType)
                {
                    case ActivityType.Order:
                    case ActivityType.CurrencyConverter:
                    case ActivityType.Crop:
                        ProgressBg.gameObject.SetActive(false);
                        Effect.SetActive(false);
                        EffIdleObj.SetActive(true);
                        break;
                    case ActivityType.GrowFund:
                        ProgressBg.gameObject.SetActive(false);
                        Effect.SetActive(false);
                        EffIdleObj.SetActive(true);
                        TimeBG.gameObject.SetActive(false);
                        break;
                    default:
                        EffIdleObj.SetActive(false);
                        ProgressBg.gameObject.SetActive(true);
                        // Resets the fill's x position to the inset so the width computed in
                        // SetProgress lines up with the background.
                        MainProgress.localPosition = new Vector3(_offset.x, MainProgress.localPosition.y, 0f);
                        InitProgressInfo();
                        break;
                }
            }
            else
            {
                WaitingContent.SetActive(true);
                NormalContent.SetActive(false);
                Effect.SetActive(false);
                EffIdleObj.SetActive(false);
            }
        }

        private void InitProgressInfo()
        {
            var curProgress = _curActivity.CurProgress;
            // The next reward index decides both the target value on the bar and how many dots are
            // lit.
            var nextIndex = _activityModule.GetNextIndex(_curActivity.ActivityId);
            var nextProgress = _activityModule.GetProgress(_curActivity.ActivityId, nextIndex);

            SetDot(nextIndex);

            // Seeds _preProgress so that a later animated update starts from the value shown now.
            _preProgress = curProgress;
            SetProgress(_preProgress, nextProgress * 1f);
            ProgressNum.text = $"{_preProgress}/{nextProgress}";
            // The badge effect is shown only while the module reports a reward can be received.
            Effect.SetActive(_activityModule.CheckCouldReceiver(_curActivity.ActivityId));
        }


        private void SetBadgeContexts() // 设置红点
        {
            var id = BadgeUtils.CombineBadgeId<int>("ActivityWindow", _curActivity.ActivityId);
            Badge.SetContext(id);
        }

        public Vector3 GetPosition()
        {
            return Transform.position;
        }


        [Event(EventIdDef.UpdateActivityProgress)]
        public void UpdateProgress(vFrame.Core.Events.IEvent e)
        {
            // A null context is a broadcast that refreshes every entry. An int context refreshes
            // only the entry with that activity id. Shop activities have no bar and are skipped in
            // both cases.
            if (e.GetContext() == null)
            {
                if (_curActivity.ActType == ActivityType.Shop)
                {
                    return;
                }
                SetProgressInfo();
            }
            else if ((int)e.GetContext() == _curActivity.ActivityId)
            {
                if (_curActivity.ActType == ActivityType.Shop)
                {
                    return;
                }
                SetProgressInfo();
            }
        }

        private void SetProgressInfo()
        {
            var curProgress = _curActivity.CurProgress;
            var nextIndex = _activityModule.GetNextIndex(_curActivity.ActivityId);
            var nextProgress = _activityModule.GetProgress(_curActivity.ActivityId, nextIndex);

            SetDot(nextIndex);
            // When the next index equals the award count, the bar jumps straight to the value.
            // Otherwise it animates from the last shown value to the new one.
            if (nextIndex == _curActivity.AwardList.Count)
            {
                ProgressNum.text = $"{curProgress}/{nextProgress}";
                SetProgress(curProgress, nextProgress);
                Effect.SetActive(_activityModule.CheckCouldReceiver(_curActivity.ActivityId));
            }
            else
            {
                // Grows the item to 0.9 over 0.25 before the 0.5 progress tween, and shrinks it to
                // 0.8 when the tween completes.
                Transform.DOScale(Vector3.one * BigScaleChange, 0.25f);
                _tween = DOTween.To(() => _preProgress, x =>
                {
                    // The setter stops updating once the shown value is within 0.1 of the target.
                    // Otherwise it writes the tweened value, rounds it for the label and resizes
                    // the fill.
                    if (Math.Abs(curProgress - _preProgress) < 0.1f) return;
                    _preProgress = x;
                    ProgressNum.text = $"{Math.Round(_preProgress)}/{nextProgress}";
                    SetProgress(_preProgress, nextProgress * 1f);
                }, curProgress * 1f, 0.5f);
                _tween.OnComplete(() =>
                {
                    Transform.DOScale(Vector3.one * SmallScaleChange, 0.25f);
                });
                Effect.SetActive(_activityModule.CheckCouldReceiver(_curActivity.ActivityId));
            }
        }

        private void SetProgress(int curProgress, int nextProgress)
        {
            SetProgress(curProgress * 1f, nextProgress * 1f);
        }

        private void SetProgress(float curProgress, float nextProgress)
        {
            // Fill width is (background width − inset) × cur / next. For example, a background of
            // 300 with progress 5 of 10 gives (300 − 15) × 0.5 = 142.5.
            MainProgress.sizeDelta = new Vector2((ProgressBg.sizeDelta.x - _offset.x) * (curProgress / nextProgress),
                MainProgress.sizeDelta.y);
        }

        private void SetDot(int nextIndex)
        {
            // Lights every dot before nextIndex. With nextIndex 3, dots 0–2 are active and the
            // rest are off.
            for (var i = 0; i < ProgressDots.Count; i++)
            {
                var result = i < nextIndex;
                ProgressDots[i].SetActive(result);
            }
        }

        [ComponentEvent("ImageBG", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid ClickButton()
        {
            //点击播放动画
            ClickAnimation.Play();

            // A waiting activity opens its notice or preview, and an open one opens its main
            // panel. Init afterwards re-reads the state, which may have changed in the meantime.
            if (_curActivity.State == ActivityStateType.Waiting)
            {
                await CreateActivityNoticePanel();
            }
            else if (_curActivity.State == ActivityStateType.Open)
            {
                // open-> over
                await CreateActivityPanel();
            }

            Init();
        }

        private void TimeStartSever()
        {
            // Permanent activities have no countdown, so no timer is attached.
            if (_curActivity.ActClass == ActivityClass.Pernanment)
            {
                return;
            }
            // Init can run several times on the same item, so any earlier timer is cancelled
            // before a new one is attached.
            _timer?.Cancel();
            // A waiting activity counts down to its opening time; any other state counts down to
            // its closing time.
            _endTime = _curActivity.State == ActivityStateType.Waiting
                ? _curActivity.OpenTime
                : _curActivity.CloseTime;

            // A non-positive end time cannot be counted down, so the entry is logged and removed.
            if (_endTime <= 0)
            {
                Debug.LogError("ActivityContent invalid closeTime!");
                Recycle();
                return;
            }

            _timer = AttachTimer(1f, SetTime);
        }

        private void SetTime()
        {
            // Remaining time is the end stamp minus the game server's current stamp. The label is
            // clamped so it never shows a negative value.
            var time = _endTime - _network.GetGameServerStamp();
            if (time <= 0)
            {
                _timer?.Cancel();
                RefreshState();
            }

            TimeText.text = TimeFormatUtils.TimeStampFormatNormal(time < 0 ? 0 : time);
        }

        private void RefreshState()
        {
            // The module advances the activity's state. Open restarts the view and countdown
            // against CloseTime, and Over spawns the next activity for the current level and
            // removes this entry. Other states leave the view as it is.
            _activityModule.ChangeActivityState(_curActivity, true);
            switch (_curActivity.State)
            {
                case ActivityStateType.Open:
                    Init();
                    break;
                case ActivityStateType.Over:
                    var scene = GetModule<SceneModule>();
                    _activityModule.CreatNextActivityNovice(scene.CurrentLevel);
                    Recycle();
                    break;
            }
        }

        /// <summary>
        /// Prefab file names, joined to ActivityPrefabDir, for the activity types whose panels are
        /// loaded by path. Types missing from this map use the default ActivityPanel branch.
        /// </summary>
        private static readonly Dictionary<ActivityType, string> ActPrefabDic = new()
        {
            {ActivityType.Shop, "ShopActivityPanel.prefab"},
            {ActivityType.Craftsman, "CraftsmanActivityPanel.prefab"},
            {ActivityType.Crop, "CropActivityPanel.prefab"},
            {ActivityType.CurrencyConverter, "CurrencyActivityPanel.prefab"},
            {ActivityType.GrowFund, "ActivityGrowFundPanel.prefab"}
        };

        //根据状态显示
        private async UniTask CreateActivityPanel() // activity 活动（进行中）
        {
            // Blocks a second main panel while one is open. OnActivityPanelClose clears the field
            // through the close listener registered below.
            if (_mainPanel != null) return;
            switch (_curActivity.ActType)
            {
                case ActivityType.Shop:
                case ActivityType.Craftsman:
                case ActivityType.CurrencyConverter:
                    var textPanel =
                        await CreateTopView<TextActivityPanel>(PathUtils.Combine(ActivityPrefabDir,
                            ActPrefabDic[_curActivity.ActType]), _curActivity);
                    textPanel.SetCloseListener(OnActivityPanelClose);
                    _mainPanel = textPanel;
                    break;
                case ActivityType.Crop:
                    var cropActivity = await CreateTopView<CropActivityPanel>(
                        PathUtils.Combine(ActivityPrefabDir, ActPrefabDic[_curActivity.ActType]),
                        _curActivity);
                    cropActivity.SetCloseListener(OnActivityPanelClose);
                    _mainPanel = cropActivity;
                    break;
                case ActivityType.GrowFund:
                    var growFund = await CreateTopView<ActivityGrowFundPanel>(
                        PathUtils.Combine(ActivityPrefabDir, ActPrefabDic[_curActivity.ActType]),
                        _curActivity);
                    growFund.SetCloseListener(OnActivityPanelClose);
                    _mainPanel = growFund;
                    break;
                default:
                    var panel = await CreateTopView<ActivityPanel>(_curActivity.ActivityId);
                    panel.SetCloseListener(OnActivityPanelClose);
                    _mainPanel = panel;
                    break;
            }
        }

        private async UniTask CreateActivityNoticePanel()
        {
            // The listed types have no notice panel. Order shows a preview built from its own
            // PreviewPrefab path, and every other type falls through to the generic
            // ActivityNoticePanel.
            switch (_curActivity.ActType)
            {
                case ActivityType.Shop:
                case ActivityType.Craftsman:
                case ActivityType.CurrencyConverter:
                case ActivityType.Crop:
                case ActivityType.GrowFund:
                case ActivityType.ActGift:
                    return;
                case ActivityType.Order:
                    await CreateTopView<OrderPreviewPanel>(ActivityPrefabDir + _curActivity.PreviewPrefab,
                        _curActivity);
                    return;
            }

            await CreateTopView<ActivityNoticePanel>(_curActivity);
        }

        private void OnActivityPanelClose()
        {
            _mainPanel = null;
        }

        protected override bool OnClose()
        {
            // Stops the countdown and kills both the progress tween and the scale tweens on this
            // transform, so none of their callbacks run after close.
            _timer?.Cancel();
            _timer = null;
            _tween?.Kill();
            Transform.DOKill();
            return base.OnClose();
        }
    }
}
