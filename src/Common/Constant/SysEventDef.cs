using Game.Constant;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Application events, cast to SysEventIdDef by their listeners: the same numbers.
    /// </summary>
    public enum SysEventDef
    {
        OnAppPause = SysEventIdDef.OnAppPause,
        OnAppResume = SysEventIdDef.OnAppResume,
    }
}
