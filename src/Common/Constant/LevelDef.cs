namespace Hotfix.Common.Constant
{
    /// <summary>
    /// UI level names (UIDef.UILevel).
    /// </summary>
    public static class LevelDef
    {
        public const string FloatUIObject = UIDef.UILevel.FloatUIObject;
    }
}
