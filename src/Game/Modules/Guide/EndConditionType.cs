namespace Hotfix.Game.Modules.Guide
{
    /// <summary>
    /// Guide end conditions: AreaUnLock 1, DurationLimit 2.
    /// </summary>
    public enum EndConditionType
    {
        AreaUnLock = 1,
        DurationLimit = 2,
    }
}
