/*
 * Guide arrow tip states: NO 0, DOING 1, HASDOING 2.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum GuideArrowTipsState
    {
        NO = 0,
        DOING = 1,
        HASDOING = 2
    }
}
