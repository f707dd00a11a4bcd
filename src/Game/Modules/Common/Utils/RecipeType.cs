/*
 * Recipe kinds: Normal 1, Advance 2.
 */
namespace Hotfix.Game.Modules.Common.Utils
{
    public enum RecipeType
    {
        Normal = 1,
        Advance = 2
    }
}
