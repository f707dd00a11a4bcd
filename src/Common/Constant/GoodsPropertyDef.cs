namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys as the castle and popup views read them: the same keys as GoodsProperty's.
    /// Icon is the goods id, from which the icon path is made.
    /// </summary>
    public static class GoodsPropertyDef
    {
        public const int GoodsId = GoodsProperty.ID;
        public const int Icon = GoodsProperty.ID;
        public const int Type = GoodsProperty.GOODS_TYPE;
        public const int GoodsType = GoodsProperty.GOODS_TYPE;
        public const int Width = GoodsProperty.SIZE;
        public const int Direct = GoodsProperty.Direct;
    }
}
