/*
 * Manual shop states: Novice 0, Normal 1.
 */
namespace Hotfix.Game.Modules.ManualShop
{
    public enum ManualShopStateType
    {
        Novice = 0,
        Normal = 1
    }
}
