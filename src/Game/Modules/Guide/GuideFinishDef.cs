/*
 * Guide finish kinds; Trigger, value 1, is the only one.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideFinishDef
    {
        Trigger = 1
    }
}
