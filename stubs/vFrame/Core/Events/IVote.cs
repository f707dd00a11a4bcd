// Replacement for vFrame's vFrame.Core.Events.IVote: one dispatched vote, its id and its context.
namespace vFrame.Core.Events
{
    public interface IVote
    {
        int GetVoteID();
        object GetContext();
        T GetContext<T>();
    }
}
