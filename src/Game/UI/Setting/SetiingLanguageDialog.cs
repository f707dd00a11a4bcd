/*
 * Lets the player pick a game language from a button group and closes with an animation. On open,
 * the group's selected button is set from the settings module's current language. Changing the
 * selection passes the chosen index back to that module as a language. A click on the close button
 * or the dialog root plays the close animation and then recycles the dialog.
 */
using Cysharp.Threading.Tasks;
using Game.Common;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Setting;
using vFrame.UI;

// ReSharper disable InconsistentNaming

namespace Hotfix.Game.UI.Setting
{
    [Asset("Assets/Bundles/UI/UIView/Setting/Prefabs/SettingLanguageDialog.prefab", false)]
    public class SetiingLanguageDialog : UIItem
    {
        private readonly SettingModule _settingModule = GetModule<SettingModule>();

        [Component("SafeArea/PanelBG/GroupLanguage")]
        public UIButtonGroup ButtonGroup;
        [Hotfix.Engine.UI.Attributes.GameObject("SafeArea/PanelBG/GroupLanguage/Language${range}", 0, 3)]
        public System.Collections.Generic.List<UnityEngine.GameObject> LanguageButtons; // in LanguageType order

        private bool _isClickClose;

        protected override UniTask<bool> OnOpen(object context)
        {
            // The group index is cast straight to and from the language enum, so the buttons must
            // stay in enum order, as LanguageButtons notes.
            ButtonGroup.SelectIndex((int)_settingModule.GetCurrentLanguage());
            return base.OnOpen(context);
        }

        [ComponentEvent("SafeArea/PanelBG/GroupLanguage", ViewDef.ViewEventType.ButtonSelectedChange, 0u, 0u, false, SoundIdDef.UIClick)]
        public void OnSelectedLanguageChange(int index)
        {
            _settingModule.ChangeLanguage((LanguageType)index);
        }

        [ComponentEvent("SafeArea/PanelBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // The flag stops a second close from starting while the animation runs, for example a
            // close-button click followed by a root click.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken(), 0f);
            // Recycle runs only after the close animation finishes.
            Recycle();
        }
    }
}
