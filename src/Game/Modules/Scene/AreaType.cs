/*
 * Area kinds: All 0, Center 1, Outer 2.
 */
namespace Hotfix.Game.Modules.Scene
{
    public enum AreaType
    {
        All = 0,
        Center = 1,
        Outer = 2
    }
}
