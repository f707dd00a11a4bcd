namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// State of a guide tip arrow, cast to int: showing (Doing) or done.
    /// </summary>
    public enum GuideTipsState
    {
        Doing = 1,
        Done = 2,
    }
}
