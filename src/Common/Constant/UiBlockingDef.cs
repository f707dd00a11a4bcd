namespace Hotfix.Common.Constant
{
    /// <summary>
    /// UI blocking names as the order module writes them.
    /// </summary>
    public static class UiBlockingDef
    {
        /// <summary>
        /// The blockable HUD elements of UIDef.UiBlockType.
        /// </summary>
        public static class UiBlockType
        {
            public const UIDef.UiBlockType OrderUi = UIDef.UiBlockType.OrderUi;
        }
    }
}
