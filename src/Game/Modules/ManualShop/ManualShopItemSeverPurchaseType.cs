/*
 * Server purchase kinds for manual shop items, Free 1 through Custom 3.
 */
namespace Hotfix.Game.Modules.ManualShop
{
    public enum ManualShopItemSeverPurchaseType
    {
        Free = 1,
        Conf,
        Custom
    }
}
