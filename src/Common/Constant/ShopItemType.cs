/*
 * Shop item kinds 0 to 9; Box is another name for TreasureBox, value 2.
 */
namespace Hotfix.Common.Constant
{
    public enum ShopItemType
    {
        Coin = 0,
        TreasureBag = 1,
        TreasureBox = 2,
        FreeGift = 3,
        Normal = 4,
        Box = TreasureBox,
        Props = 5,
        Resources = 6,
        Seed = 7,
        SeedsPackage = 8,
        Other = 9,
    }
}
