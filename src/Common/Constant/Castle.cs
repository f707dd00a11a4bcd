namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys of a castle: its goods id, level, and the production that runs
    /// TotalConsumeTime seconds from StartTimestamp.
    /// </summary>
    public static class Castle
    {
        public const int Id = GoodsProperty.ID;
        public const int Level = GoodsProperty.CASTLE_LEVEL;
        public const int StartTimestamp = GoodsProperty.CASTLE_RECV_TIME;
        public const int TotalConsumeTime = GoodsProperty.CASTLE_PRODUCT_INTERVAL;
    }
}
