using UnityEngine;

namespace Game.Common
{
    /// <summary>
    /// PlayerPrefs access for the game. Keys may be given in parts (a base key and, say, the player
    /// id and an item id); the parts are joined with '_' into one key, so each player keeps his
    /// own values: ("GiftPopup", "1001", "7") → "GiftPopup_1001_7".
    /// </summary>
    public static class PlayerPrefsUtils
    {
        private const char KeySeparator = '_';

        private static string MakeKey(params string[] parts)
        {
            return string.Join(KeySeparator, parts);
        }

        public static int GetInt(string key, int defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue);
        }

        /// <summary>
        /// Reads the int stored under the joined key, 0 when there is none.
        /// </summary>
        public static int GetInt(params string[] keyParts)
        {
            return PlayerPrefs.GetInt(MakeKey(keyParts), 0);
        }

        public static void SetInt(string key, int value)
        {
            PlayerPrefs.SetInt(key, value);
        }

        public static void SetInt(string key, string keyPart, int value)
        {
            PlayerPrefs.SetInt(MakeKey(key, keyPart), value);
        }

        public static void SetInt(string key, string keyPart1, string keyPart2, int value)
        {
            PlayerPrefs.SetInt(MakeKey(key, keyPart1, keyPart2), value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return PlayerPrefs.GetString(key, defaultValue);
        }

        public static string GetString(string key, string keyPart, string defaultValue)
        {
            return PlayerPrefs.GetString(MakeKey(key, keyPart), defaultValue);
        }

        public static string GetString(string key, string keyPart1, string keyPart2, string defaultValue)
        {
            return PlayerPrefs.GetString(MakeKey(key, keyPart1, keyPart2), defaultValue);
        }

        public static void SetString(string key, string value)
        {
            PlayerPrefs.SetString(key, value);
        }

        public static void SetString(string key, string keyPart, string value)
        {
            PlayerPrefs.SetString(MakeKey(key, keyPart), value);
        }

        public static void SetString(string key, string keyPart1, string keyPart2, string value)
        {
            PlayerPrefs.SetString(MakeKey(key, keyPart1, keyPart2), value);
        }

        public static void Save()
        {
            PlayerPrefs.Save();
        }
    }
}
