using Hotfix.Game.Modules.Activity;

namespace Hotfix.Game.UI.Travel
{
    /// <summary>
    /// Activity states under the server's names: an activity still to open is a waiting one.
    /// </summary>
    public static class EmActivityOpenState
    {
        public const ActivityStateType EmActivityOpenState_TO_OPEN = ActivityStateType.Waiting;
    }
}
