using System.Collections.Generic;

namespace Game.Core.EventLog
{
    /// <summary>
    /// Analytics: named events with string parameters.
    /// </summary>
    public interface IEventLogController
    {
        void SendEvent(string eventName, Dictionary<string, string> parameters);
    }
}
