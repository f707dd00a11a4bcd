namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Update notices of a superlative building (goods property GtUpdateNotice).
    /// </summary>
    public static class GoodsUpdateNoticeType
    {
        public const int None = 0;
        public const int Miraculous = 20;
    }
}
