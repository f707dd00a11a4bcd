// Replacement for vFrame's vFrame.UI.UIText: a uGUI Text that can show a localized text by its id.
using System;
using UnityEngine.UI;

namespace vFrame.UI
{
    public class UIText : Text
    {
        /// <summary>
        /// Turns a localization id into the text of the current language (set by the app side). Unset, or
        /// answering null, the id itself is shown.
        /// </summary>
        public static Func<string, string> LocalizeHandler;

        /// <summary>
        /// Shows the localized text of the id, with args filled into its {0}, {1}... places.
        /// </summary>
        public void SetLocalizeId(string id, params object[] args)
        {
            var handler = LocalizeHandler;
            var format = (handler != null ? handler(id) : null) ?? id ?? string.Empty;
            if (args == null || args.Length == 0)
            {
                text = format;
                return;
            }

            try
            {
                text = string.Format(format, args);
            }
            catch (FormatException)
            {
                text = format;
            }
        }
    }
}
