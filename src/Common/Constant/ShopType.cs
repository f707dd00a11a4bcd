/*
 * Shop categories numbered 1 to 5, from Coin to Item.
 */
namespace Hotfix.Common.Constant
{
    public enum ShopType
    {
        Coin = 1,
        Material = 2,
        BuildingMaterial = 3,
        SpecialCommodity = 4,
        Item = 5
    }
}
