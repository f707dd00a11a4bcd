/*
 * Activity award states, Normal 1 through Lock 4.
 */
namespace Hotfix.Game.Modules.Activity
{
    public enum ActivityAwardType
    {
        Normal = 1,
        Over,
        Waiting,
        Lock
    }
}
