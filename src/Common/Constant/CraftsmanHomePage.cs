namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property key of a craftsman: seconds of the day's production left.
    /// </summary>
    public static class CraftsmanHomePage
    {
        public const int DayShengProduceTime = GoodsProperty.CRAFTSMEN_TIME;
    }
}
