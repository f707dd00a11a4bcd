/*
 * Manual shop item kinds numbered 1 to 6 in declared order.
 */
namespace Hotfix.Game.Modules.ManualShop
{
    public enum ManualShopItemType
    {
        Scratcher = 1,
        SecondGift,
        Gift,
        Advertise,
        Waiting,
        FreeGift
    }
}
