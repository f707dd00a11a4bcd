/*
 * Activity classes numbered 1 to 4 in declared order.
 */
namespace Hotfix.Game.Modules.Activity
{
    public enum ActivityClass
    {
        Local = 1,
        Sever,
        Pernanment,
        SeverNoLimit,
    }
}
