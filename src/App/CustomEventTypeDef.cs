namespace Game
{
    /// <summary>
    /// The UI's own names for events (task and reward effects). They share the event key space with
    /// EventIdDef, and each is the EventIdDef event its listeners take, with the same context.
    /// </summary>
    public enum CustomEventTypeDef
    {
        MainTaskRefresh = Constant.EventIdDef.MainTaskItemUpdate,
        MainTaskLevelup = Constant.EventIdDef.MainTaskItemMoveAnimation,
        ResourceAdd = Constant.EventIdDef.ResourcesAddRefresh,
        OpenEffectCommon = Constant.EventIdDef.UIPlayEffect,
        ThemeIslandReward = Constant.EventIdDef.ClickThemeReward,
    }
}
