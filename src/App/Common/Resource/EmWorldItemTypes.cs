namespace Game.Common.Resource
{
    /// <summary>
    /// Kinds of world item, compared with GoodsConf_Goods_Record.GoodType; the numbers are those
    /// of the goods type column (the same as GoodsTypeDef where both name a kind).
    /// </summary>
    public enum EmWorldItemTypes
    {
        /// <summary>Buildings built with workers that produce on a timer.</summary>
        Production = 2,
        /// <summary>Crops and fruit trees that ripen.</summary>
        Crops = 4,
        /// <summary>Resource trees, felled over time.</summary>
        Resources = 6,
        Craftsmen = 13,
        /// <summary>Ore, dug over time.</summary>
        Mineral = 14,
        /// <summary>Mineral resource buildings.</summary>
        BuildMineral = 18,
        /// <summary>Shops that restock on a timer.</summary>
        Shop = 22,
    }
}
