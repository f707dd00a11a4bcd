namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys, cast to int by the castle and speed-up dialogs: the same keys as
    /// GoodsProperty's. A build runs ConstructTimeIntervalKey seconds from ConstructTimeStampKey; a crop
    /// ripens MatureTimeIntervalKey seconds after MatueTimeKey.
    /// </summary>
    public enum GoodsPropertyKeyDef
    {
        GoodsConfigIDKey = GoodsProperty.ID,
        GoodsTypeKey = GoodsProperty.GOODS_TYPE,
        ConstructLevelKey = GoodsProperty.CASTLE_LEVEL,
        ConstructTimeIntervalKey = GoodsProperty.BuildTime,
        ConstructTimeStampKey = GoodsProperty.StartTimestamp,
        MatueTimeKey = GoodsProperty.MATURITY_START_TIME,
        MatureTimeIntervalKey = GoodsProperty.MATURITY_TIME,
    }
}
