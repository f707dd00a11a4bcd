// Replacement for vFrame's vFrame.Core.Events.IEventListener: an object that receives events.
namespace vFrame.Core.Events
{
    public interface IEventListener
    {
        void OnEvent(IEvent e);
    }
}
