/*
 * Confirmation dialog with a red cancel button and a green use button. Use calls the listener set
 * by SetOnOkClickListener, cancel does not; both then play the panel close animation and recycle
 * the dialog.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using static Hotfix.Common.Constant.ViewDef;

namespace Hotfix.Game.UI.Popup
{
    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/UseUnlimitedEnergyPopup.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Dialog")]
    public class UseUnlimitedEnergyDialog : UIPanel
    {
        /// <summary>
        /// Set by whichever button is pressed first, so clicks during the close animation are
        /// ignored.
        /// </summary>
        private bool _isClose = false;
        private Action _clickOkBtn;

        public void SetOnOkClickListener(Action action)
        {
            _clickOkBtn = action;
        }

        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonRed", ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnCancelClick()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        [ComponentEvent("SafeArea/PanelBG/GroupButton/ButtonGreen", ViewEventType.ButtonClick)]
        public async UniTaskVoid OnBtnUseClick()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            // The listener runs before the animation, so its effect stands even if destruction
            // cancels the animation.
            _clickOkBtn?.Invoke();
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }
    }
}
