/*
 * A dialog with no state of its own: the close button, the find button and the background image
 * all just recycle the panel.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Game.UI.Travel
{
    [Asset("Assets/Bundles/UI/UIView/Travel/Prefabs/TravelFindDialog.prefab")]
    [UIView("Dialog")]
    public class TravelFindDialog : UIPanel
    {
        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnCloseClick()
        {
            Recycle();
        }

        [ComponentEvent("SafeArea/ButtonFind", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnFindClick()
        {
            // Find has no extra effect here; it closes exactly like the close button.
            OnCloseClick();
        }

        [ComponentEvent("Image", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnButtonClick()
        {
            OnCloseClick();
        }
    }
}
