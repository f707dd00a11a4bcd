namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Server return codes of action uploads: a parameter error is expected and not logged.
    /// </summary>
    public static class ErrorCodeDef
    {
        public const int Error_Action_Param = 21001;
    }
}
