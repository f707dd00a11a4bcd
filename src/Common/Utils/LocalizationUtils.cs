/*
 * Fetches localized text for an id from the game's localization service; the overload with
 * arguments fills the text's placeholders through string.Format.
 */
using vFrame.Core.Singletons;
using Game;

namespace Hotfix.Common.Utils
{
    public static class LocalizationUtils
    {
        public static string GetLocalizedText(this string localizeId)
        {
            return Singleton<GameApp>.Instance().GetLocalization().GetText(localizeId);
        }
        
        public static string GetLocalizedText(string localizeId, params object[] args)
        {
            string localizedText = Singleton<GameApp>.Instance().GetLocalization().GetText(localizeId);
            return string.Format(localizedText, args);
        }
    }
}
