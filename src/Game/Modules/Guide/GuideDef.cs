/*
 * Holds the asset folder path for guide UI textures, ending in a slash.
 */
namespace Hotfix.Game.Modules.Guide
{
    public static class GuideDef
    {
        public const string GuideUIPath = "Assets/Bundles/UI/UIView/Guide/Textures/";
    }
}
