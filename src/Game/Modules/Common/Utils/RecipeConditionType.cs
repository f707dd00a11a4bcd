/*
 * Recipe condition kinds: SceneLevel 1, CookingLevel 2.
 */
namespace Hotfix.Game.Modules.Common.Utils
{
    public enum RecipeConditionType
    {
        SceneLevel = 1,
        CookingLevel = 2
    }
}
