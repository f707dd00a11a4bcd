namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Event sent when a base goods changed by a speed-up; numbered apart from the other event ids.
    /// </summary>
    public enum HotfixEventDef
    {
        NotifyBaseGoodsChange = 3013,
    }
}
