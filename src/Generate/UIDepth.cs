using Hotfix.Common.Constant;

namespace Hotfix.Generate
{
    /// <summary>
    /// UI level names for [UIView(...)].
    /// </summary>
    public static class UIDepth
    {
        public const string Window = UIDef.UILevel.Window;
        public const string Dialog = UIDef.UILevel.Dialog;
    }
}
