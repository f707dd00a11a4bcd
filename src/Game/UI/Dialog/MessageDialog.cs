/*
 * Shows a message dialog with a title, body text and one green button. MessageDialog fills its
 * texts from a DialogContext on open, and both its green and close buttons run the same confirm
 * step: with no listener the dialog recycles, otherwise it recycles only when the listener returns
 * true. MessageDialogHigh reuses the same prefab on the "Loading" layer with binding depth 2 and
 * keeps a static IsOpen flag that is set on open and cleared on close.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.Views.Components;
using Hotfix.Game.Scenes.Board;
using System;
using vFrame.Core.Loggers;
using vFrame.UI;

namespace Hotfix.Game.UI.Dialog
{
    [Asset(Constant.AssetPathUI + "UICommon/Dialogs/Prefabs/MessageDialog.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Loading", false, false)]
    public class MessageDialogHigh : MessageDialog
    {
        /// <summary>
        /// Static, so callers can check it without a reference to the dialog.
        /// </summary>
        public static bool IsOpen { get; private set; }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override UniTask<bool> OnOpen(object context)
        {
            IsOpen = true;
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            IsOpen = false;
            return base.OnClose();
        }
    }

    [Asset(Constant.AssetPathUI + "UICommon/Dialogs/Prefabs/MessageDialog.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Dialog", false, false)]
    public class MessageDialog : UIPanel
    {
        [Component("PanelBG/TextTitle")] public UIText Title;
        [Component("PanelBG/ImageContent/TextContent")] public UIText Content;
        [Component("PanelBG/ButtonGreen/Text")] public UIText ButtonText;

        private Func<bool> _greenButtonClick;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The context is expected to be a DialogContext; its texts are copied into the labels
            // before the base open runs.
            var dialogContext = context as DialogContext;
            Title.text = dialogContext.Title;
            Content.text = dialogContext.Content;
            ButtonText.text = dialogContext.GreenBtnText;
            return base.OnOpen(context);
        }

        /// <summary>
        /// The listener's return value decides closing: true recycles the dialog, false keeps it
        /// open.
        /// </summary>
        public void SetClickListener(Func<bool> action)
        {
            _greenButtonClick = action;
        }

        [ComponentEvent("PanelBG/ButtonGreen", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIConfirm)]
        public void OnGreenButtonClick()
        {
            ConfirmAndClose();
        }

        [ComponentEvent("PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIConfirm)]
        public void OnBtnCloseClick()
        {
            // The close button also runs the green listener, so dismissing is handled the same way
            // as confirming.
            ConfirmAndClose();
        }

        private void ConfirmAndClose()
        {
            if (_greenButtonClick == null)
            {
                Recycle();
                return;
            }

            // When the listener returns false the dialog stays open and can be clicked again.
            if (_greenButtonClick.Invoke())
            {
                Recycle();
            }
        }
    }
}
