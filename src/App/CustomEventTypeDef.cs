namespace Game
{
    /// <summary>
    /// Ids of the UI's own custom events (task and reward effects). They share the event key space
    /// with EventIdDef and SysEventIdDef, so they sit above EventIdDef's range.
    /// </summary>
    public enum CustomEventTypeDef
    {
        MainTaskRefresh = 2001,
        MainTaskLevelup = 2002,
        ResourceAdd = 2003,
        OpenEffectCommon = 2004,
        ThemeIslandReward = 2005,
    }
}
