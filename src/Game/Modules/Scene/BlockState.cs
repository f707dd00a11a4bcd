/*
 * Block states: Open 0, Lock 1, None 2.
 */
namespace Hotfix.Game.Modules.Scene
{
    public enum BlockState
    {
        Open = 0,
        Lock = 1,
        None = 2,
    }
}
