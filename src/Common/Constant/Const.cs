namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Time spans in seconds, the unit of server timestamps.
    /// </summary>
    public static class Const
    {
        public const int Day = 24 * 60 * 60;
    }
}
