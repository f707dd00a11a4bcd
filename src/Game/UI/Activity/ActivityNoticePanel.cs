/*
 * Window panel that previews an activity that has not started yet. It shows a localized title,
 * preview text, an optional preview image and a countdown to the activity's OpenTime. The
 * countdown closes the panel once the server time reaches the opening time, and so do the
 * background, close and OK buttons. Closing plays an animation before the panel is recycled, and
 * OnClose cancels the timer. ActObj and the virtual InitSet let subclasses change what is
 * displayed.
 */
using Game.Utils;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Activity;
using Cysharp.Threading.Tasks;
using Game.Network;
using Hotfix.Engine;
using UnityEngine;
using vFrame.UI;

namespace Hotfix.Game.UI.Activity
{
    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivityNoticePanel.prefab")]
    [UIView("Window")]
    public class ActivityNoticePanel : UIPanel
    {
        protected ActivityObj ActObj;
        private readonly INetworkManager _network = Singleton<HotfixApp>.Instance().GetNetworkManager();
        
        [Component("SafeArea/ImageBG/TopTimer/TextTime")] public UIText TextTime;
        [Component("SafeArea/ImageBG/ImagePreview")] public UIImage ImagePreview;
        [Component("SafeArea/ImageBG/TextContent/TextPreview")] public UIText TextPreview;
        [Component("SafeArea/ImageBG/Title/Text")] public UIText TextTitle;
        [Component("/")] public Animation Ani;
        private bool _isClose;
        private long _endTime;
        private Timer _timer;

        public override UniTask<bool> Open(object context = null)
        {
            // The context must be an ActivityObj. The "as" cast leaves ActObj null for any other
            // type, and InitSet then dereferences it.
            ActObj = context as ActivityObj;
            
            InitSet();
            TimeStartSever();
            return base.Open(context);
        }

        protected override bool OnClose()
        {
            _timer?.Cancel();
            _timer = null;
            return base.OnClose();
        }

        protected virtual void InitSet()
        {
            TextTitle.text =string.IsNullOrWhiteSpace(ActObj.Name) ? "" : LocalizationUtils.GetLocalizedText(ActObj.Name);
            TextPreview.text = string.IsNullOrWhiteSpace(ActObj.PreviewText) ? "" : LocalizationUtils.GetLocalizedText(ActObj.PreviewText);
            // Without a preview resource, the image keeps whatever sprite the prefab already has.
            if (!string.IsNullOrWhiteSpace(ActObj.PreviewResource))
            {
                ImagePreview.sprite = LoadAsset<Sprite>(PathUtils.Combine("Assets/Bundles/UI/UIView/Activity/Textures/Main/",ActObj.PreviewResource));
            }
        }

        private void TimeStartSever()
        {
            _endTime = ActObj.OpenTime;

            // If the opening time has already passed, the panel starts closing at once and no
            // timer is attached.
            if (_endTime - _network.GetGameServerStamp() <= 0)
            {
                OnBtnCloseClick().Forget();
                return;
            }

            // Runs once right away so the countdown text is filled before the first timer tick.
            SetTime();
            _timer = AttachTimer(1f, SetTime);
        }

        private void SetTime()
        {
            // At or past zero the timer stops and the panel closes. The label is clamped to zero
            // so the last frame shows no negative time.
            var time = _endTime - _network.GetGameServerStamp();
            if (time <= 0)
            {
                _timer?.Cancel();
                OnBtnCloseClick().Forget();
            }

            TextTime.text = TimeFormatUtils.TimeStampFormatNormal(time < 0 ? 0 : time);
        }

        [ComponentEvent("/", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonOk", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // The timer and the buttons can both call this method; the flag makes only the first
            // call play the animation and recycle the panel.
            if (_isClose) return;
            _isClose = true;

            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }
    }
}
