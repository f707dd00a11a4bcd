/*
 * UI regions to hide: All 1, LeftAndRight 2, Top 3.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum HideUIPosition
    {
        All = 1,
        LeftAndRight = 2,
        Top = 3
    }
}
