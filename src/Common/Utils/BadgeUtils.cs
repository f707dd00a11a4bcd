/*
 * Builds badge ids by joining a base id and one or two values with underscores, each value
 * formatted by string interpolation.
 */
using vFrame.Core.Loggers;

namespace Hotfix.Common.Utils
{
    public static class BadgeUtils
    {
        private static readonly LogTag BadgeLogTag = new LogTag("Badge");
        
        private const string IdSplitter = "_";
        
        /// <summary>
        /// For example, ("shop", 3) gives "shop_3", and ("shop", 3, 7) gives "shop_3_7".
        /// </summary>
        public static string CombineBadgeId<T>(string badgeIdBase, T value)
        {
            return $"{badgeIdBase}{IdSplitter}{value}";
        }

        public static string CombineBadgeId<T1, T2>(string badgeIdBase, T1 value1, T2 value2)
        {
            return $"{badgeIdBase}{IdSplitter}{value1}{IdSplitter}{value2}";
        }

        [System.Diagnostics.Conditional("DEBUG")]
        public static void DebugLog(string message, params object[] args)
        {
        }
    }
}
