namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Scenes by kind, cast to int: the home island is the main scene.
    /// </summary>
    public enum SceneType
    {
        HomeIsland = SceneDef.MainSceneId,
    }
}
