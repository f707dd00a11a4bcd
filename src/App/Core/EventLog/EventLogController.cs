using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game.Core.EventLog
{
    /// <summary>
    /// There is no analytics service here, so each event goes to the log, with its parameters.
    /// </summary>
    public class EventLogController : IEventLogController
    {
        public void SendEvent(string eventName, Dictionary<string, string> parameters)
        {
            var text = parameters == null || parameters.Count == 0
                ? string.Empty
                : string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value));
            Logger.Info(LogTagDef.Game, "[EventLog] {0} {1}", eventName, text);
        }
    }
}
