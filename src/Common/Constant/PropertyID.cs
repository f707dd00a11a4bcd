namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys of ores and resource trees: the same keys as GoodsProperty's. A tree's
    /// felling round starts at BeginTime and lasts TimeRound seconds.
    /// </summary>
    public static class PropertyID
    {
        public const int BeginTime = GoodsProperty.LAST_COUNTDOWN_START_TIME;
        public const int TimeRound = GoodsProperty.COUNTDOWN_TIME;
        public const int HasNext = GoodsProperty.DESTROY_EMPTY;
        public const int ExtractableFlag = GoodsProperty.COUNTDOWN_AUTO_CYCLE;
        public const int DailyExtLimit = GoodsProperty.DIG_COUNT;
        public const int DailyCycleLimit = GoodsProperty.DailyCycleLimit;
        public const int TestUser = GoodsProperty.TestUser;
    }
}
