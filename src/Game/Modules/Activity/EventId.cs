using Game.Constant;

namespace Hotfix.Game.Modules.Activity
{
    /// <summary>
    /// Names under which the activity module sends events: the EventIdDef events their listeners
    /// take, with the same context; those with no listener are numbered apart.
    /// </summary>
    public enum EventId
    {
        ActivityInfoLoaded = EventIdDef.ActivityDataLoaded,
        ActivityOnStateChange = EventIdDef.ActivityRefresh,
        ActivityProgress = EventIdDef.UpdateActivityProgress,
        ActivityNotice = EventIdDef.UpdateActivityProgress,
        ActivityIndexChanged = EventIdDef.ActivityLevelUp,
        CreateActivityElf = EventIdDef.CreateActivityElf,
        ActivityElfCollected = EventIdDef.RecycleActivityElf,
        EffectPlay = EventIdDef.UIPlayEffect,
        UIPlayEffectEvent = EventIdDef.UIPlayEffect,
        CreateActivityTopBtn = EventIdDef.CreatActivityContent,
        AddActivityLoopEvent = 3015,
        RemoveActTopBtn = 3016,
    }
}
