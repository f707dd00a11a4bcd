/*
 * Activity states: Waiting 0, Open 1, Over 2, Preview 3.
 */
namespace Hotfix.Game.Modules.Activity
{
    public enum ActivityStateType
    {
        Waiting = 0,
        Open = 1,
        Over = 2,
        Preview = 3,
    }
}
