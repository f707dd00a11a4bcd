/*
 * Generic text activity popup. OnOpen stores the ActivityObj, fills the title, the tip and an
 * optional image, runs the subclass hook, then starts a one-second countdown to the activity's
 * close time measured against the game server clock. When the countdown reaches zero, or the
 * activity has already ended at open, the panel closes itself through the same path as its close
 * buttons. OnClose cancels the timer so no tick keeps running after closing.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Hotfix.Common.Utils;
using UnityEngine;
using Hotfix.Common.Constant;
using Game.Network;
using Game.Utils;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [UIView("Window")]
    public class TextActivityPanel : UIPanel
    {
        /// <summary>
        /// Protected so subclasses can read activity fields; it is assigned before their OnOpen
        /// hook runs.
        /// </summary>
        protected ActivityObj ActObj;
        private readonly INetworkManager _network = Singleton<HotfixApp>.Instance().GetNetworkManager();
        private Timer _timer;
        
        // 监听回调
        private bool _isClose;
        /// <summary>
        /// Optional callback invoked at the start of closing, before the animation.
        /// </summary>
        private System.Action _closeAction;
        
        // 活动相关
        private long _endTime;
        
        //ui
        [Component("SafeArea/ImageBG/Title/Text")]
        public UIText TextTitle;

        [Component("SafeArea/ImageBG/TopTimer/TextTime")] public UIText TextTime;

        [Component("SafeArea/ImageBG/ScrollView/Viewport/Content/TextTip")]
        public UIText TextTip;

        [Component("SafeArea/ImageBG/ImageActivity")]
        public UIImage ImageActivity;

        protected override UniTask<bool> OnOpen(object context)
        {
            ActObj = context as ActivityObj;
            TextTitle.text = string.IsNullOrEmpty(ActObj.Name) ? "" : LocalizationUtils.GetLocalizedText(ActObj.Name);
            TextTip.text =  string.IsNullOrEmpty(ActObj.Desc) ? "" : LocalizationUtils.GetLocalizedText(ActObj.Desc);
            if (!string.IsNullOrWhiteSpace(ActObj.ImageResources))
            {
                // Loaded only when a file name is set; otherwise the prefab's image stays.
                ImageActivity.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/Main/", ActObj.ImageResources));
            }
            
            // The subclass hook runs after the base text is set, so an override may replace any of
            // it.
            OnOpen();
            StartTimer();
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            _timer?.Cancel();
            _timer = null;
            return base.OnClose();
        }
        
        protected virtual void OnOpen()
        {
            
        }

        private void StartTimer()
        {
            _timer?.Cancel();
            _endTime = ActObj.CloseTime;
            // If the server time has already reached CloseTime, the panel starts closing instead
            // of counting down.
            if (_network.GetGameServerStamp() >= _endTime)
            {
                OnBtnCloseClick().Forget();
                return ;
            }
            
            // Ticks once immediately so the label is correct before the first one-second interval.
            OnTick();
            _timer = AttachTimer(1.0f, OnTick);
        }
        
        private void OnTick()
        {
            // For example, CloseTime 1000 and server stamp 940 give remain 60.
            var remain = _endTime - _network.GetGameServerStamp();
            
            //倒计时结束处理
            if (remain <= 0)
            {
                // On expiry the timer is cancelled and closing begins, but the label is still
                // updated, clamped so it shows zero rather than a negative value.
                _timer?.Cancel();
                OnBtnCloseClick().Forget();
            }

            TextTime.text = TimeFormatUtils.TimeStampFormatNormal(remain < 0 ? 0 : remain);
        }

        public void SetCloseListener(System.Action closeAction)
        {
            _closeAction = closeAction;
        }
        
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonOk", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Stops timer expiry and button clicks from starting two closes; the listener fires
            // before the close animation starts.
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            _closeAction?.Invoke();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());

            Recycle();
        }
    }
}
