using System;
using System.Collections.Generic;
using System.IO;
using Game.Common;
using Game.Constant;
using Game.Utils;
using Newtonsoft.Json;
using vFrame.Core.Events;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game
{
    /// <summary>
    /// The texts of the current language, by text id. Each language has a table
    /// StreamingAssets/Localization/&lt;LanguageType&gt;.json mapping ids to texts; an id missing
    /// there is taken from the English table, and one missing there too is shown as the id itself
    /// and, if it has the form of a text id ("ID_..."), reported with the LanguageStringMiss event.
    /// Texts that are not ids (names written in the config tables as they are) come back unchanged.
    /// </summary>
    public class Localization
    {
        private const string Folder = "Localization";
        private const LanguageType FallbackLanguage = LanguageType.English;
        private const string TextIdPrefix = "ID_";

        private readonly IEventDispatcher _eventDispatcher;
        private Dictionary<string, string> _texts = new Dictionary<string, string>();
        private Dictionary<string, string> _fallbackTexts = new Dictionary<string, string>();

        /// <summary>
        /// Raised after the language changed, with the new language's name.
        /// </summary>
        public event Action<string> OnLocalize;

        public LanguageType Language { get; private set; }

        public Localization(IEventDispatcher eventDispatcher, LanguageType language)
        {
            _eventDispatcher = eventDispatcher;
            _fallbackTexts = LoadTable(FallbackLanguage);
            Load(language);
        }

        public string GetText(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return string.Empty;
            }

            if (_texts.TryGetValue(id, out var text) || _fallbackTexts.TryGetValue(id, out text))
            {
                return text;
            }

            if (id.StartsWith(TextIdPrefix, StringComparison.Ordinal))
            {
                _eventDispatcher?.DispatchEvent((int)SysEventIdDef.LanguageStringMiss, id);
            }

            return id;
        }

        /// <summary>
        /// Switches to the language's table and tells the OnLocalize listeners.
        /// </summary>
        public void ChangeLanguage(LanguageType language)
        {
            Load(language);
            OnLocalize?.Invoke(language.ToString());
        }

        private void Load(LanguageType language)
        {
            Language = language;
            _texts = language == FallbackLanguage ? _fallbackTexts : LoadTable(language);
        }

        private static Dictionary<string, string> LoadTable(LanguageType language)
        {
            var path = PathUtils.RelativeStreamingAssetsPathToAbsolutePath(
                PathUtils.Combine(Folder, language + ".json"));
            if (!File.Exists(path))
            {
                Logger.Warning(LogTagDef.Config, "No text table for {0}: {1}", language, path);
                return new Dictionary<string, string>();
            }

            return JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(path))
                   ?? new Dictionary<string, string>();
        }
    }
}
