/*
 * Purchase unlock conditions; Area, value 1, is the only one.
 */
namespace Hotfix.Game.Modules.ManualShop
{
    public enum UnlockBuyCondition
    {
        Area = 1
    }
}
