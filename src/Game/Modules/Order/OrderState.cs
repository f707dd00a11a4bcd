/*
 * Order states: UnKnow 0, NoStart 1, Making 2, Complete 3.
 */
namespace Hotfix.Game.Modules.Order
{
    public enum OrderState
    {
        UnKnow = 0,
        NoStart = 1,
        Making = 2,
        Complete = 3
    }
}
