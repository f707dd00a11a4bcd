using UnityEngine;

namespace Game.Common
{
    public static class ApplicationUtils
    {
        /// <summary>
        /// Set once the game itself decided to quit; the launcher then lets the quit through
        /// without asking the quit voters again (they already had their say, e.g. the player sync
        /// that delays the quit until its upload is done).
        /// </summary>
        public static bool IsQuitting { get; internal set; }

        public static void Quit()
        {
            IsQuitting = true;
            Application.Quit();
        }
    }
}
