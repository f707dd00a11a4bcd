namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Scene ids by role, cast to int: the vice island is the mystery island.
    /// </summary>
    public enum RoleSceneId
    {
        ViceIsland = SceneDef.MysterySceneId,
    }
}
