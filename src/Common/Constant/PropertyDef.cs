namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys as the goods view and notifications read them: the same keys as
    /// GoodsProperty's. A crop's production started at ProductionTime and ripens ProductionMaturityTime
    /// seconds later.
    /// </summary>
    public static class PropertyDef
    {
        public const int GoodsBaseId = GoodsProperty.ID;
        public const int GoodsType = GoodsProperty.GOODS_TYPE;
        public const int Size = GoodsProperty.SIZE;
        public const int AssetName = GoodsProperty.PREFAB;
        public const int GoodsContentType = GoodsProperty.PREFAB_TYPE;
        public const int AnimationName = GoodsProperty.AnimationName;
        public const int ShowOrderMerge = (int)EntityDef.GoodsPropertyType.IsTipsNextGoods;
        public const int ProductionTime = GoodsProperty.MATURITY_START_TIME;
        public const int ProductionMaturityTime = GoodsProperty.MATURITY_TIME;
        public const int GoodsIsProduction = GoodsProperty.IsProduction;
    }
}
