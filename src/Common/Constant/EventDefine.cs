using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Names under which the daily-task and invite views send events: the EventIdDef events their
    /// listeners take, with the same context.
    /// </summary>
    public enum EventDefine
    {
        UIMaterialAdd = EventIdDef.UIMaterialAdd,
        UIPlayEffect = EventIdDef.UIPlayEffect,
        SetNoAd = EventIdDef.NoAdsBegin,
        DailyTaskAllClear = EventIdDef.ClickAllClear,
        DailyTaskFindAddEvent = EventIdDef.AddSceneEntityArrow,
    }
}
