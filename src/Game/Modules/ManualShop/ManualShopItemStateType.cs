/*
 * Manual shop item states, declared from Normal 2 down to LevelLocked 0.
 */
namespace Hotfix.Game.Modules.ManualShop
{
    public enum ManualShopItemStateType
    {
        Normal = 2,
        OverLocked = 1,
        LevelLocked = 0
    }
}
