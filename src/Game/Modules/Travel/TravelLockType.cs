namespace Hotfix.Game.Modules.Travel;

// ReSharper disable once InconsistentNaming
public enum TravelLockType
{
    /// <summary>
    /// None is 0, the default of an unset field, and sits apart from every real lock rule.
    /// </summary>
    None = 0,

    DefUnlock = 1,      // 默认解锁

    AreaLock = 2,       // 区域解锁

    ActivityLock = 3,   // 活动解锁

    LevelLock = 4,      // 等级解锁
}
