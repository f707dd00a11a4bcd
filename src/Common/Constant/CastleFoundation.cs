namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys of a castle foundation: how many palaces it holds and its icons.
    /// </summary>
    public static class CastleFoundation
    {
        public const int FullCount = GoodsProperty.CASTLE_FOUNDATION_PALACE_COUNT;
        public const int Icon = GoodsProperty.FoundationIcon;
        public const int NoBuiltIcon = GoodsProperty.FoundationNoBuiltIcon;
    }
}
