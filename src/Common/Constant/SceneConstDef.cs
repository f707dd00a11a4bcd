namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Scene ids of the shop: the first (main) scene and the second (vice island) scene.
    /// </summary>
    public static class SceneConstDef
    {
        public const int SceneId_First = SceneDef.MainSceneId;
        public const int SceneId_Second = SceneDef.MysterySceneId;
    }
}
