/*
 * View event kinds 1 to 7 for button, layout item, toggle, scroll and input field changes;
 * Undefined is 0.
 */
namespace Hotfix.Common.Constant
{
    public static partial class ViewDef
    {
    public enum ViewEventType
    {
        Undefined = 0,

        ButtonClick = 1,
        LayoutItemEnabled = 2,
        LayoutItemDisabled = 3,
        ToggleValueChange = 4,
        ScrollValueChange = 5,
        ButtonSelectedChange = 6,
        InputFieldEndEdit = 7,
    }
    }
}
