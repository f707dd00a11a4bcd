/*
 * Marks a method as a handler for one event id, given as either enum or a raw int and stored as
 * int. Several can sit on one method, and EventListener reads them when it binds handlers.
 */
using System;
using Game.Constant;

namespace Hotfix.Engine.Base.Components
{
    [AttributeUsage(AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class EventAttribute : Attribute
    {
        private readonly int _eventId;

        public EventAttribute(EventIdDef eventId)
        {
            _eventId = (int)eventId;
        }

        public EventAttribute(SysEventIdDef eventId)
        {
            _eventId = (int)eventId;
        }

        public EventAttribute(int eventId)
        {
            _eventId = eventId;
        }

        public int GetEventId()
        {
            return _eventId;
        }
    }
}
