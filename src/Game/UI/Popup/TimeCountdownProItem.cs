/*
 * Shows an old duration beside a new one that can count down live, plus a help button that opens
 * TimeCountdownProHelpPopup with text built by SetPropertyType. InitTimeCountdown stores the end
 * stamp, runs UpdateTimer once and, while time remains, attaches a repeating timer. Each tick
 * updates the new time and notifies the tick listener; at zero it cancels the timer and calls the
 * finish callback. SetPropertyType has to run before the button is pressed, otherwise the text is
 * empty and no popup opens.
 */
using Game.Network;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Npc;
using System;
using System.Text;
using UnityEngine;
using Timer = Hotfix.Engine.Base.Timer.Timer;
using vFrame.Core.Events;
using vFrame.UI;

namespace Hotfix.Game.UI.Popup
{
    public class TimeCountdownProItem : UIItem
    {
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();

        [Component("TextOldTime")] public UIText TextOldTime;
        [Component("TextTime")] public UIText TextNewTime;
        [Component("ButtonHelp/PopupPosition")] public RectTransform PopupParent;


        private TimeCountdownProHelpPopup _popup;
        private string _popupText;
        private Timer _timer;
        private INetworkManager _networkManager;

        private long _endTime;
        private Action _finish;
        private Action<long> _tick;

        public void InitTime(long oldTime, long newTime)
        {
            SetOldTimeText(oldTime);
            TextNewTime.text = newTime < GameTimeDef.OneHourTotalSecond
                ? TimeFormatUtils.TimeStampFormat(newTime)
                : TimeFormatUtils.TimeStampFormatCommon(newTime);
        }

        public void InitTimeCountdown(long oldTime, long endTime, Action finish)
        {
            _endTime = endTime;
            _finish = finish;
            _networkManager = Singleton<HotfixApp>.Instance().GetNetworkManager();
            SetOldTimeText(oldTime);
            UpdateTimer();
            // If the end stamp has already passed, UpdateTimer above has already fired the finish
            // callback, so no timer is attached.
            if (endTime -_networkManager.GetGameServerStamp() <= 0)
            {
                return;
            }

            _timer?.Cancel();
            _timer = AttachTimer(1, UpdateTimer);
        }

        public void SetTickListener(Action<long> tickAction)
        {
            _tick = tickAction;
        }

        //设置文字
        public void SetPropertyType(NpcPropertyType type, long oldTime)
        {
            var sbHelp = new StringBuilder();
            var hero = _heroModule.GetPropertyCount(type);

            if (oldTime >= 100 && hero != null)
            {
                var attribute = hero.HeroAttribute;
                int value = attribute.AttributeUp;

                //属性提供
                if (value > 0 && NpcAttributeDef.AttributeLocalization.TryGetValue((NpcAttributeType)attribute.AttributeType, out var attributeKey))
                {
                    // When AttributeUp is a multiple of 10, the float value is shown as a whole
                    // percent; otherwise the raw value is scaled by 0.001 and formatted with P1,
                    // so 125 becomes 0.125 and prints as 12.5 percent in the current culture's
                    // style.
                    sbHelp.Append(LocalizationUtils.GetLocalizedText(attributeKey, value % 10 == 0 ? $"{(int)attribute.AttributeUpFloat}%" : $"{value * 0.001f:P1}"));
                }
            }

            // 木匠活动描述
            if (type == NpcPropertyType.Build || type == NpcPropertyType.Felling)
            {
                bool craftsmanIsValid = _activityModule.HasValidActivity(ActivityType.Craftsman);
                if (craftsmanIsValid)
                {
                    // The newline is added only after an attribute line, so the text never starts
                    // with a blank line.
                    if (sbHelp.Length > 0)
                    {
                        sbHelp.Append("\n");
                    }
                    // The integer from FunctionUtils.GetIntValue(66) is inserted into the
                    // localized description with a percent sign.
                    sbHelp.Append(LocalizationUtils.GetLocalizedText("ID_CRAFTSMAN_ACTIVITY_DESC", $"{FunctionUtils.GetIntValue(66)}%"));
                }
            }

            _popupText = sbHelp.ToString();
        }

        public void RecyclePopup()
        {
            if (_popup != null)
            {
                _popup.Recycle();
            }
        }

        public void CancelTimeCountdown()
        {
            _timer?.Cancel();
            _timer = null;
        }

        private void SetOldTimeText(long time)
        {
            TextOldTime.text = time <  GameTimeDef.OneHourTotalSecond ? TimeFormatUtils.TimeStampFormat(time) : TimeFormatUtils.TimeStampFormatCommon(time);
        }

        private void UpdateTimer()
        {
            long countdown = _endTime - _networkManager.GetGameServerStamp();
            if (countdown <= 0)
            {
                CancelTimeCountdown();
                _finish?.Invoke();
                return;
            }
            TextNewTime.text = TimeFormatUtils.TimeStampFormat(countdown);
            _tick?.Invoke(countdown);
        }

        [ComponentEvent("ButtonHelp")]
        public async UniTaskVoid OnButtonHelpClick()
        {
            // Recycling the open popup first means a second press replaces it instead of adding
            // another one.
            if (_popup != null)
            {
                _popup.Recycle();
            }
            if (string.IsNullOrWhiteSpace(_popupText)) return;

            // The text is passed as the open context, which TimeCountdownProHelpPopup requires to
            // be a string.
            var created = await CreateSubView<TimeCountdownProHelpPopup>(PopupParent, _popupText);
            _popup = created as TimeCountdownProHelpPopup;
        }
    }
}
