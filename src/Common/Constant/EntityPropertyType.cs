namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods property keys as the exhibition and energy goods read them: the same keys as
    /// GoodsProperty's. An exhibit produces for GoodsContinueTime seconds from GoodsActivationTime.
    /// ExhibitionGoods reads the hall's id as Level and its level as GoodsInProductTime.
    /// </summary>
    public static class EntityPropertyType
    {
        public const int ConfigId = GoodsProperty.ID;
        public const int GoodsId = GoodsProperty.ID;
        public const int Level = GoodsProperty.ID;
        public const int GoodsActivationTime = GoodsProperty.EXHIBITION_LAST_RECV_TIME;
        public const int GoodsContinueTime = GoodsProperty.EXHIBITION_INTERNAL;
        public const int ExhibitionGoodsReward = GoodsProperty.EXHIBITION_HAS_REWARD;
        public const int GoodsInProductTime = GoodsProperty.EXHIBITION_LEVEL;
    }
}
