namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// Activated is 0, so an unset area reads as activated rather than locked.
    /// </summary>
    public enum AreaState
    {
        Activated = 0,
        Locked = 1,
        Unactivated = 2
    }
}
