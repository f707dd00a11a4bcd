// Replacement for vFrame's names of the UI layers (vFrame.UI): the level strings that [UIView] takes.
namespace vFrame.UI
{
    public static class ViewLayer
    {
        public const string Window = "Window";
        public const string Dialog = "Dialog";
    }

    public static class UIDepth
    {
        public const string Window = "Window";
        public const string Dialog = "Dialog";
    }
}
