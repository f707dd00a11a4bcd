using System.Collections.Generic;
using UnityEngine;

namespace Game.Common
{
    public static class LanguageDef
    {
        /// <summary>
        /// PlayerPrefs key of the chosen language (written by the settings module).
        /// </summary>
        public const string LanguagePrefsKey = "languagev1";

        /// <summary>
        /// Each language's name as shown in its own language.
        /// </summary>
        public static readonly Dictionary<LanguageType, string> LanguageTitleDic = new Dictionary<LanguageType, string>
        {
            { LanguageType.English, "English" },
            { LanguageType.ChineseSimplified, "简体中文" },
            { LanguageType.ChineseTraditional, "繁體中文" },
            { LanguageType.Arabic, "العربية" },
        };

        /// <summary>
        /// The language the player chose, else the one matching the system language, else
        /// English.
        /// </summary>
        public static LanguageType GetLanguage()
        {
            var saved = PlayerPrefs.GetInt(LanguagePrefsKey, -1);
            if (saved >= 0 && LanguageTitleDic.ContainsKey((LanguageType)saved))
            {
                return (LanguageType)saved;
            }

            switch (Application.systemLanguage)
            {
                case SystemLanguage.ChineseSimplified:
                    return LanguageType.ChineseSimplified;
                case SystemLanguage.ChineseTraditional:
                    return LanguageType.ChineseTraditional;
                default:
                    return LanguageType.English;
            }
        }
    }
}
