/*
 * Guide triggers: None 0, then four events numbered 1 to 4.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideTriggerDef
    {
        None = 0,
        GetNewMainTask = 1,
        CompleteGuideGroup = 2,
        UnLockArea = 3,
        AfterEnterScene = 4
    }
}
