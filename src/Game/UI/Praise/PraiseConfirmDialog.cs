/*
 * Shows a yes/no confirmation dialog. Only the confirm button runs the handler given to
 * SetHandler, and every button closes the dialog. The _isClose flag makes sure a panel instance
 * closes once and fires the handler at most once.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Praise
{
    [Asset("Assets/Bundles/UI/UIView/Praise/Prefabs/PraiseConfirmDialog.prefab")]
    [UIView("Dialog")]
    public class PraiseConfirmDialog : UIPanel
    {
        /// <summary>
        /// Set by the first close or confirm, so later clicks during recycling do nothing.
        /// </summary>
        private bool _isClose = false;
        /// <summary>
        /// Callback for the confirm button. It is stored until the button is pressed, and it may be
        /// null.
        /// </summary>
        private System.Func<UniTaskVoid> _handler;

        public void SetHandler(System.Func<UniTaskVoid> handler)
        {
            _handler = handler;
        }

        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnButtonCloseClick()
        {
            CloseSelf();
        }
        
        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            CloseSelf();
        }
        
        [ComponentEvent("SafeArea/ButtonCancel", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnButtonCancel()
        {
            CloseSelf();
        }
        
        [ComponentEvent("SafeArea/ButtonSure", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void OnButtonSure()
        {
            // The guard comes before the handler call, so a double tap cannot run the handler
            // twice.
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            // The handler is started but not awaited, so the panel recycles straight away while
            // the handler's async work goes on.
            _handler?.Invoke();
            Recycle();
        }

        /// <summary>
        /// Shared by the close, background and cancel buttons. Like OnButtonSure it checks and sets
        /// _isClose, but it never runs the handler.
        /// </summary>
        private void CloseSelf()
        {
            if (_isClose)
            {
                return;
            }
            _isClose = true;
            Recycle();
        }
    }
}
