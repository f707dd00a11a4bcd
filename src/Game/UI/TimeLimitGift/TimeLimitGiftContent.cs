/*
 * Shows the entry widget for one time-limited gift with a countdown of its remaining time. On open
 * it stores the gift from the context and runs SetTime at once and then through an attached timer.
 * SetTime computes remaining = ContinueTime − (server stamp − StartTime). When that reaches zero,
 * the timer is cancelled, the module is told the gift is over, and the widget removes the gift and
 * recycles itself. A click opens GiftsWindow focused on this gift. A purchase-success event for
 * this gift closes the widget, or forwards to ActivityModule when it is an activity gift.
 */
using Game.Constant;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.TimeLimitGift;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.UI;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.TimeLimitGift
{
    public class TimeLimitGiftContent : UIItem
    {
        private readonly ActivityModule _activityModule = GetModule<ActivityModule>();
        private readonly TimeLimitGiftModule _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();

        [Component("ImageBG/TimeBG/TimeContent/Text")]
        public UIText TimeText;
        [Component("ImageBG")] 
        public Animation ClickAnimation;

        private TimeLimitGiftObj _curGift;
        private long _time;
        private Timer _timer;

        protected override UniTask<bool> OnOpen(object context)
        {
            var info = context as TimeLimitGiftObj;
            SaveGiftInfo(info);
            InitSet();
            return base.OnOpen(context);
        }

        private void SaveGiftInfo(TimeLimitGiftObj info)
        {
            _curGift = info;
        }

        private void InitSet()
        {
            TimeStart();
        }

        private string GetWindowPrefab(int index)
        {
            return "Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/TimeLimitGifWindow" + index + ".prefab";
        }

        [ComponentEvent("ImageBG", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid ClickButton()
        {
            ClickAnimation.Play();
            // _curGift is passed as the window's context, so GiftsWindow centers this gift's page.
            await CreateTopView<GiftsWindow>(GetDestroyCancellationToken(), _curGift);
        }

        private void CloseSelf()
        {
            // The gift is marked Over before the module drops it, and the widget is recycled last.
            _curGift.State = GiftState.Over;
            _timeLimitGiftModule.RemoveGift(_curGift.GiftId);
            Recycle();
        }
        
        [Event(EventIdDef.GiftPurchaseSuccess)]
        public void PurchaseSuccess(IEvent e)
        {
            // The event context must be a boxed int gift id; other widgets ignore ids that are not
            // theirs.
            var id = (int) e.GetContext();
            if (_curGift.GiftId != id)
            {
                return;
            }

            // Only an ActGift keeps its widget after purchase, and it is passed on to
            // PurchaseActGift instead.
            if (_curGift.GiftClass != TimeLimitGiftClass.ActGift)
            {
                CloseSelf();
                return;
            }
            _activityModule.PurchaseActGift(20, _curGift.GiftId);
        }

        protected override bool OnClose()
        {
            // Cancelling the timer on close stops SetTime from running on a recycled widget.
            RemoveTimer();
            return base.OnClose();
        }
        
        public void SetAsLastSibling()
        {
            // Becoming the last sibling puts this widget after its siblings in the parent's order,
            // which in Unity UI draws it on top.
            Transform.SetAsLastSibling();
        }
        
        private void TimeStart()
        {
            // SetTime runs once before the timer is attached, so the text is filled at open
            // instead of after the first tick.
            SetTime();
            _timer = AttachTimer(1, SetTime, null, true, false);
        }
        
        private void RemoveTimer()
        {
            // The null check covers a close before TimeStart has attached the timer.
            if(_timer != null)
            {
                Timer.Cancel(_timer);
            }
        }

        private void SetTime()
        {
            var time = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Example: ContinueTime 3600, StartTime 1000 and stamp 1600 leave 3600 − 600 = 3000,
            // in the server stamp's units.
            _time = _curGift.ContinueTime - (time - _curGift.StartTime);
            // Exactly zero also ends the gift.
            if (_time <= 0)
            {
                RefreshTimeEnd();
                return;
            }
            SetTimeText();
        }

        private void SetTimeText()
        {
            TimeText.text = TimeFormatUtils.TimeStampFormatCommon(_time);
        }

        private void RefreshTimeEnd()
        {
            RemoveTimer();
            // GiftOver is called before CloseSelf sets the state to Over and removes the gift from
            // the module.
            _timeLimitGiftModule.GiftOver(_curGift.GiftId);
            CloseSelf();
        }
    }
}
