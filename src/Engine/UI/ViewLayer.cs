using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI
{
    /// <summary>
    /// UI level names for [UIView(ViewLayer.Dialog)].
    /// </summary>
    public static class ViewLayer
    {
        public const string Window = UIDef.UILevel.Window;
        public const string Dialog = UIDef.UILevel.Dialog;
    }
}
