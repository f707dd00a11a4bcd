// Replacement for vFrame's vFrame.Core.Loggers.LogTag: the name a log line is filed under.
namespace vFrame.Core.Loggers
{
    public class LogTag
    {
        public LogTag(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public override string ToString()
        {
            return Name;
        }
    }
}
