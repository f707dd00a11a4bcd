using Hotfix.Common.Constant;

namespace Hotfix.Game.Base.Inputs
{
    /// <summary>
    /// UI level names of the object layers, for [UIView(...)].
    /// </summary>
    public static class UIModuleName
    {
        public const string Object = UIDef.UILevel.Object;
        public const string ObjectHigh = UIDef.UILevel.ObjectHigh;
    }
}
