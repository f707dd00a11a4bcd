// Replacement for vFrame's vFrame.Core.Loggers.Logger: formats a line and writes it to the console's
// error stream (standard output stays free for the host's screen), as "[Level][Tag] text".
using System;

namespace vFrame.Core.Loggers
{
    public static class Logger
    {
        private static readonly object LockObject = new object();

        public static void Debug(string format, params object[] args) => Write("Debug", null, format, args);
        public static void Debug(LogTag tag, string format, params object[] args) => Write("Debug", tag, format, args);
        public static void Info(string format, params object[] args) => Write("Info", null, format, args);
        public static void Info(LogTag tag, string format, params object[] args) => Write("Info", tag, format, args);
        public static void Warning(string format, params object[] args) => Write("Warning", null, format, args);
        public static void Warning(LogTag tag, string format, params object[] args) => Write("Warning", tag, format, args);
        public static void Error(string format, params object[] args) => Write("Error", null, format, args);
        public static void Error(LogTag tag, string format, params object[] args) => Write("Error", tag, format, args);

        private static void Write(string level, LogTag tag, string format, object[] args)
        {
            var text = format ?? string.Empty;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(text, args);
                }
                catch (FormatException)
                {
                    text = text + " " + string.Join(", ", args);
                }
            }

            var line = tag == null ? $"[{level}] {text}" : $"[{level}][{tag.Name}] {text}";
            lock (LockObject)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}
