/*
 * Shows a countdown label whose background widens for spans of an hour or more. InitTime shows a
 * fixed span with no timer. InitTimeCountdown stores an end stamp and attaches a repeating timer
 * that compares it with the server stamp; when no time is left, it drops the timer and fires the
 * finish callback. OnClose cancels the timer.
 */
using Game.Network;
using global::Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using System;
using UnityEngine;
using Timer = Hotfix.Engine.Base.Timer.Timer;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    public class TimeCountdownItem : UIItem
    {
        private const int MinuteWidth = 135;
        private const int HourWidth = 176;

        [Component("ImageBG")]
        public RectTransform RectBg;
        [Component("ImageBG/TextTime")]
        public UIText TextTime;

        private Timer _timer;
        private INetworkManager _networkManager;

        private long _endTime;
        private Action _countdownFinish;
        private Action<long> _tick;

        public void InitTime(long countdownTime, bool isRefreshUI = true)
        {
            if (isRefreshUI)
            {
                RefreshUI(countdownTime >= GameTimeDef.OneHourTotalSecond);
            }
            // Spans under an hour use TimeStampFormat and longer ones TimeStampFormatCommon, but
            // the ticking path in UpdateTimer uses TimeStampFormat for every span.
            TextTime.text = countdownTime < GameTimeDef.OneHourTotalSecond ? TimeFormatUtils.TimeStampFormat(countdownTime) : TimeFormatUtils.TimeStampFormatCommon(countdownTime);
        }

        public void InitTimeCountdown(long endTime, Action finish)
        {
            _endTime = endTime;
            _countdownFinish = finish;
            _networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();
            long countdown = endTime - _networkManager.GetGameServerStamp();
            // The width is set only from the starting span, so a countdown that starts above an
            // hour keeps the hour width after it drops below one.
            RefreshUI(countdown >= GameTimeDef.OneHourTotalSecond);
            UpdateTimer();
            // UpdateTimer above has already fired the finish callback for an end stamp in the
            // past; returning here just keeps a timer from being attached.
            if (countdown <= 0)
            {
                CancelTimeCountdown();
                return;
            }

            // Cancelling the previous timer keeps repeated calls from stacking several timers on
            // the same label.
            _timer?.Cancel();
            _timer = AttachTimer(1, UpdateTimer);
        }

        public void CancelTimeCountdown()
        {
            _timer?.Cancel();
            _timer = null;
        }

        public void SetTickListener(Action<long> tickAction)
        {
            _tick = tickAction;
        }

        private void RefreshUI(bool isHour)
        {
            var size = RectBg.sizeDelta;
            size.x = isHour ? HourWidth : MinuteWidth;
            RectBg.sizeDelta = size;
        }

        private void UpdateTimer()
        {
            long countdown = _endTime - _networkManager.GetGameServerStamp();
            if (countdown <= 0)
            {
                CancelTimeCountdown();
                _countdownFinish?.Invoke();
                return;
            }
            TextTime.text = TimeFormatUtils.TimeStampFormat(countdown);
            _tick?.Invoke(countdown);
        }

        protected override bool OnClose()
        {
            CancelTimeCountdown();
            return base.OnClose();
        }
    }
}
