// Replacement for vFrame's vFrame.Core.Events.IEvent: one dispatched event, its id and its context.
namespace vFrame.Core.Events
{
    public interface IEvent
    {
        int GetEventID();
        object GetContext();
        T GetContext<T>();
    }
}
