/*
 * Confirms deletion of the player's account. The close button only recycles the panel. The delete
 * button asks PlayerModule to delete the account, and only on success it shows a localized
 * completion message whose click listener quits the application. On failure the dialog stays open,
 * so the player can retry or close it.
 */
using Cysharp.Threading.Tasks;
using Game.Common;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using UnityEngine;
using UnityEngine.UI;

namespace Hotfix.Game.UI.Setting
{
    [Asset(@"Assets/Bundles/UI/UIView/Setting/Prefabs/AccountDeletionConfirmDialog.prefab")]
    [Sound(SoundIdDef.UIOpen, SoundIdDef.UIClose)]
    [UIView("Dialog", false)]
    public class AccountDeletionConfirmDialog : UIPanel
    {
        private PlayerModule _playerModule = GetModule<PlayerModule>();

        [ComponentEvent("PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UICancel)]
        public void OnBtnCloseClick()
        {
            Recycle();
        }

        [ComponentEvent("PanelBG/ButtonDelete", ViewDef.ViewEventType.ButtonClick, soundId: SoundIdDef.UIConfirm)]
        public async UniTaskVoid ButtonDeleteClicked()
        {
            // DeleteAccount returns false on failure, and returning here leaves this dialog up
            // with no completion message.
            if (!await _playerModule.DeleteAccount())
            {
                return;
            }
            await ShowDeletionCompletedMessageAndQuit();
        }

        private static async UniTask ShowDeletionCompletedMessageAndQuit()
        {
            // Title and content are localized here, while the two button ids are passed
            // unlocalized in the DialogContext.
            string titleText = LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            string contentText = LocalizationUtils.GetLocalizedText("ID_DELETE_ACCOUNT_FINISHED_CONTENT");
            DialogContext context = new DialogContext(titleText, contentText, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            var messageDialog = await CreateTopView<MessageDialog>(default, context);
            // The click listener quits the application outright; its false return value is handed
            // back to MessageDialog.
            messageDialog.SetClickListener(() =>
            {
                ApplicationUtils.Quit();
                return false;
            });
            // Awaiting recycle keeps ButtonDeleteClicked suspended until the message dialog is
            // gone.
            await messageDialog.WaitForRecycle();
        }
    }
}
