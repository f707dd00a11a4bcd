namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods types (GoodsTypeDef numbers), cast to int, whose resources fly to the HUD: wood comes
    /// from resource trees.
    /// </summary>
    public enum ResFlyType
    {
        Wood = GoodsTypeDef.ResourcesTree,
    }
}
