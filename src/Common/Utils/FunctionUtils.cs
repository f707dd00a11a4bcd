/*
 * Resolves function values by id from three places in order: a server-supplied map, a local cache,
 * then the config table through the shared reader, caching config hits. The typed getters all read
 * through GetStringValue and convert its text, returning 0 when it does not parse.
 * InitializeDataFromServer swaps in a copy of the server map, whose entries then win over cached
 * and config values.
 */
using System.Collections.Generic;
using System.Globalization;
using Game;
using Game.Core.Configs;
using vFrame.Core.Singletons;

namespace Hotfix.Common.Utils
{
    public static class FunctionUtils
    {
        /// <summary>
        /// Only config-table values are written here and it is never cleared; server values are
        /// checked first, so it cannot hide them.
        /// </summary>
        private static readonly Dictionary<int, string> Cache = new();
        private static readonly IConfigReader Reader = Singleton<GameApp>.Instance().GetConfigReader();
        /// <summary>
        /// Replaced, not merged, by InitializeDataFromServer; an id missing from the new map falls
        /// back to config.
        /// </summary>
        private static Dictionary<int, string> dataFromServer = new();

        public static string GetStringValue(int funcId)
        {
            if (dataFromServer.TryGetValue(funcId, out var value))
            {
                return value;
            }

            if (Cache.TryGetValue(funcId, out var cacheValue)) return cacheValue;

            var record = Reader.GetRecord<XlsxConvert.Auto.FunctionConf.FunctionConf_Func_Record>("Id", funcId);
            Cache[funcId] = record.Val;
            return record.Val;
        }

        public static int GetIntValue(int funcId)
        {
            // Values are parsed as double with the invariant culture so that "1.5" reads the same
            // on any device locale; text that fails to parse yields 0.
            if (!double.TryParse(GetStringValue(funcId), NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var value))
            {
                return 0;
            }

            // Math.Round defaults to round-half-to-even: "2.5" gives 2, "3.5" gives 4.
            return (int)System.Math.Round(value);
        }
        
        public static long GetLongValue(int funcId)
        {
            var text = GetStringValue(funcId);
            // Whole numbers go through long first so large values keep full precision, e.g.
            // "9007199254740993", which a double would alter.
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var whole))
            {
                return whole;
            }

            if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var value))
            {
                return 0;
            }

            // Fractional text is truncated toward zero instead of rounded.
            return (long)value;
        }

        public static float GetFloatValue(int funcId)
        {
            if (!float.TryParse(GetStringValue(funcId), NumberStyles.Float, CultureInfo.InvariantCulture,
                    out var value))
            {
                return 0;
            }

            return value;
        }
        
        public static void InitializeDataFromServer(Dictionary<int,string> externalData)
        {
            dataFromServer = new Dictionary<int, string>(externalData);
        }
    }
}
