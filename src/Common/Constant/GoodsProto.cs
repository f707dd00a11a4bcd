namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys under the server's field names: the same keys as GoodsProperty's.
    /// </summary>
    public static class GoodsProto
    {
        public const int GOODS_ID = GoodsProperty.ID;
        public const int GOODS_TYPE = GoodsProperty.GOODS_TYPE;
        public const int GOODS_NEXTID = GoodsProperty.NEXT_ID;
        public const int GOODS_ORDERID = (int)EntityDef.GoodsPropertyType.OderId;
        public const int SHOW_BOX_TYPE = GoodsProperty.ShowBoxType;
        public const int THEMEID = GoodsProperty.ThemeId;
        public const int GOODS_ORE_CURSTAGENEED = GoodsProperty.OreStageNeed;
        public const int GOODS_ORE_CURSTAGESTEP = GoodsProperty.OreStageStep;
    }
}
