namespace Hotfix.Game.Modules.Scene
{
    /// <summary>
    /// Activated is 0, so an unset area reads as activated rather than locked.
    /// </summary>
    public enum AreaState
    {
        Activated = 0,
        Locked = 1,
        Unactivated = 2,
        // Other names: an active area is activated; an unlocked one is no longer locked but not
        // yet activated. Disable is an area out of play.
        Active = Activated,
        Activation = Activated,
        Unlock = Unactivated,
        Unlocked = Unactivated,
        Disable = 3,
    }
}
