// Replacement for vFrame's vFrame.UI.ViewLayer: the UI layer names that [UIView] takes.
namespace vFrame.UI
{
    public static class ViewLayer
    {
        public const string Window = "Window";
        public const string Dialog = "Dialog";
    }
}
