using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI
{
    /// <summary>
    /// UI level names for [UIView(WindowType.Window)].
    /// </summary>
    public static class WindowType
    {
        public const string Window = UIDef.UILevel.Window;
        public const string Dialog = UIDef.UILevel.Dialog;
    }
}
