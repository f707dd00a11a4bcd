using vFrame.Core.Loggers;

namespace Game.Constant
{
    /// <summary>
    /// Log tags of the game, one per area; passed as the first argument of vFrame's Logger.
    /// </summary>
    public static class LogTagDef
    {
        /// <summary>
        /// Each tag is one shared instance, created once when the class is first used; compare by
        /// the field, not by building a new LogTag.
        /// </summary>
        public static readonly LogTag Game = new LogTag("Game");
        public static readonly LogTag Config = new LogTag("Config");
        public static readonly LogTag Network = new LogTag("Network");
        public static readonly LogTag UI = new LogTag("UI");
        public static readonly LogTag View = new LogTag("View");
        public static readonly LogTag Audio = new LogTag("Audio");
        public static readonly LogTag Guide = new LogTag("Guide");
        public static readonly LogTag Plot = new LogTag("Plot");
        public static readonly LogTag Trigger = new LogTag("Trigger");
        public static readonly LogTag IAP = new LogTag("IAP");
        public static readonly LogTag SDK = new LogTag("SDK");
        public static readonly LogTag PlayerSync = new LogTag("PlayerSync");
    }
}
