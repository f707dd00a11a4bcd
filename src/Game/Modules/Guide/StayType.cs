/*
 * Stay kinds: Stay 1, TreeSeconds 2.
 */
namespace Hotfix.Game.Modules.Guide
{
    public enum StayType
    {
        Stay = 1,
        TreeSeconds = 2
    }
}
