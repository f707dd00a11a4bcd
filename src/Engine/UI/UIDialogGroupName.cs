using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI
{
    /// <summary>
    /// UI level names for [UIView(UIDialogGroupName.Dialog)].
    /// </summary>
    public static class UIDialogGroupName
    {
        /// <summary>
        /// const, so the values are copied from UIDef.UILevel at compile time and can be used as
        /// attribute arguments.
        /// </summary>
        public const string Window = UIDef.UILevel.Window;
        public const string Dialog = UIDef.UILevel.Dialog;
        public const string Guide = UIDef.UILevel.Guide;
        public const string Notification = UIDef.UILevel.Notification;
    }
}
