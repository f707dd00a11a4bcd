// Replacement for vFrame's vFrame.Core.Events.IVoteListener: an object that answers votes (false = against).
namespace vFrame.Core.Events
{
    public interface IVoteListener
    {
        bool OnVote(IVote e);
    }
}
