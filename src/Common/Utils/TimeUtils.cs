namespace Hotfix.Common.Utils
{
    /// <summary>
    /// Time spans in seconds, the unit of server timestamps.
    /// </summary>
    public static class TimeUtils
    {
        public const int Minute = 60;
        public const int Hour = 60 * Minute;
        public const int Day = 24 * Hour;
    }
}
