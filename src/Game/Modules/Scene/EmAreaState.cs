namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// Area states under the server's names: a done area is an activated one.
    /// </summary>
    public static class EmAreaState
    {
        public const AreaState Done = AreaState.Activated;
    }
}
