using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI
{
    /// <summary>
    /// UI level names for [UIView(Layer.Dialog)].
    /// </summary>
    public static class Layer
    {
        public const string Dialog = UIDef.UILevel.Dialog;
    }
}
