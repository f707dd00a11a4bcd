/*
 * Recipe states: Locked 0, UnLocked 1.
 */
namespace Hotfix.Game.Modules.Common.Utils
{
    public enum RecipeState
    {
        Locked = 0,
        UnLocked = 1
    }
}
