// Replacement for vFrame's vFrame.Core.Events.IEventDispatcher: listeners and vote listeners by id.
// Every Add returns a handle (never 0) that the matching Remove takes. Ids are ints; an enum value is
// taken as its number.
using System;

namespace vFrame.Core.Events
{
    public interface IEventDispatcher
    {
        uint AddEventListener(IEventListener listener, int eventId);
        uint AddEventListener(IEventListener listener, Enum eventId);
        uint AddEventListener(Action<IEvent> listener, int eventId);
        uint AddEventListener(Action<IEvent> listener, Enum eventId);
        void RemoveEventListener(uint handle);

        uint AddVoteListener(IVoteListener listener, int voteId);
        uint AddVoteListener(IVoteListener listener, Enum voteId);
        uint AddVoteListener(Func<IVote, bool> listener, int voteId);
        uint AddVoteListener(Func<IVote, bool> listener, Enum voteId);
        void RemoveVoteListener(uint handle);

        void DispatchEvent(int eventId, object context = null);
        void DispatchEvent(Enum eventId, object context = null);

        /// <summary>
        /// Asks every vote listener of the id; true when none voted against.
        /// </summary>
        bool DispatchVote(int voteId, object context = null);
        bool DispatchVote(Enum voteId, object context = null);
    }
}
