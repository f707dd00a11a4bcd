using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// Scene ids of the guide tips: tips show in the explore (main) scene; the bonus scene is the
    /// paradise bay.
    /// </summary>
    public static class PublicConst
    {
        public const int ExploreSceneId = SceneDef.MainSceneId;
        public const int BonusSceneId = SceneDef.ParadiseBaySceneId;
    }
}
