namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Server return codes of data uploads: the function is closed on the server.
    /// </summary>
    public static class ErrorCode
    {
        public const int FunctionClosure = 21002;
    }
}
