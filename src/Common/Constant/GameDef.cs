namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Game definitions of the key popup: the area a key first unlocks in the main scene, and the
    /// UI levels.
    /// </summary>
    public static class GameDef
    {
        public const int KeyUnlockAreaId = 102;

        /// <summary>
        /// UI level names (UIDef.UILevel).
        /// </summary>
        public static class UILevel
        {
            public const string FloatUIObject = UIDef.UILevel.FloatUIObject;
        }
    }
}
