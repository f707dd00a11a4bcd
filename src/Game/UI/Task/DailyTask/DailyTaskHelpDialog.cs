/*
 * Help popup for daily tasks. Both buttons run the same guarded close, which plays the exit
 * animation and recycles the panel after one second. SetHandler stores a callback from the caller
 * in _handle.
 */
using System;
using Game.UI.Common;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Task.DailyTask
{
    [Asset("Assets/Bundles/UI/UIView/Task/DailyTask/Prefabs/DailyTaskHelpDialog.prefab")]
    [UIView(UILayerNames.DialogLayer, fullScreen: false)]
    public class DailyTaskHelpDialog : UIPanel
    {
        /// <summary>
        /// This flag makes repeated clicks during the one-second close return early.
        /// </summary>
        private bool _isClose;
        private Func<UniTaskVoid> _handle;

        [ComponentEvent("SafeArea/ButtonToFinish", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnButtonClick()
        {
            CloseSelf().Forget();
        }

        [ComponentEvent("Button", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            CloseSelf().Forget();
        }

        public void SetHandler(Func<UniTaskVoid> handle)
        {
            _handle = handle;
        }

        private async UniTaskVoid CloseSelf()
        {
            if (_isClose)
            {
                return;
            }

            _isClose = true;
            AnimationUtils.ResetThenPlayByName(Transform, "TongYongXiaoShi", true);

            // The 1000 ms delay runs on the Update loop so the exit animation can finish before
            // the panel is recycled.
            await UniTask.Delay(1000, delayTiming: PlayerLoopTiming.Update);

            Recycle();
        }
    }
}
