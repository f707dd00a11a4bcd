/*
 * Guide action condition; GetMainTask, value 1, is the only one.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum ActionCondition
    {
        GetMainTask = 1
    }
}
