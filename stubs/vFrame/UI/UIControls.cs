// Replacement for vFrame's uGUI control wrappers (vFrame.UI): toggle, toggle group, slider, scroll rect and
// input field, each the uGUI control itself.
using UnityEngine.UI;

namespace vFrame.UI
{
    public class UIToggle : Toggle
    {
    }

    public class UIToggleGroup : ToggleGroup
    {
    }

    public class UISlider : Slider
    {
    }

    public class UIScrollRect : ScrollRect
    {
    }

    public class UIInputField : InputField
    {
    }
}
