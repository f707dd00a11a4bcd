// Replacement for vFrame's vFrame.Core.Events.EventDispatcher: the dispatcher the app side hands out.
// A dispatch works on a snapshot of the id's listeners, so listeners may add or remove listeners
// (themselves included) while it runs; one removed during the dispatch is not called any more.
// A listener that throws is logged and the others still run.
using System;
using System.Collections.Generic;
using vFrame.Core.Loggers;

namespace vFrame.Core.Events
{
    public class EventDispatcher : IEventDispatcher
    {
        private sealed class Entry
        {
            public uint Handle;
            public int Id;
            public bool IsVote;
            public bool Removed;
            public Action<IEvent> OnEvent;
            public Func<IVote, bool> OnVote;
        }

        private sealed class Message : IEvent, IVote
        {
            private readonly int _id;
            private readonly object _context;

            public Message(int id, object context)
            {
                _id = id;
                _context = context;
            }

            public int GetEventID() => _id;
            public int GetVoteID() => _id;
            public object GetContext() => _context;
            public T GetContext<T>() => _context == null ? default : (T) _context;
        }

        private static readonly LogTag Tag = new LogTag("Event");

        private readonly object _lock = new object();
        private readonly Dictionary<int, List<Entry>> _events = new Dictionary<int, List<Entry>>();
        private readonly Dictionary<int, List<Entry>> _votes = new Dictionary<int, List<Entry>>();
        private readonly Dictionary<uint, Entry> _handles = new Dictionary<uint, Entry>();
        private uint _lastHandle;

        public uint AddEventListener(IEventListener listener, int eventId)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            return AddEventListener(listener.OnEvent, eventId);
        }

        public uint AddEventListener(IEventListener listener, Enum eventId)
        {
            return AddEventListener(listener, Convert.ToInt32(eventId));
        }

        public uint AddEventListener(Action<IEvent> listener, int eventId)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            return Add(new Entry {Id = eventId, OnEvent = listener});
        }

        public uint AddEventListener(Action<IEvent> listener, Enum eventId)
        {
            return AddEventListener(listener, Convert.ToInt32(eventId));
        }

        public void RemoveEventListener(uint handle)
        {
            Remove(handle, false);
        }

        public uint AddVoteListener(IVoteListener listener, int voteId)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            return AddVoteListener(listener.OnVote, voteId);
        }

        public uint AddVoteListener(IVoteListener listener, Enum voteId)
        {
            return AddVoteListener(listener, Convert.ToInt32(voteId));
        }

        public uint AddVoteListener(Func<IVote, bool> listener, int voteId)
        {
            if (listener == null)
            {
                throw new ArgumentNullException(nameof(listener));
            }

            return Add(new Entry {Id = voteId, IsVote = true, OnVote = listener});
        }

        public uint AddVoteListener(Func<IVote, bool> listener, Enum voteId)
        {
            return AddVoteListener(listener, Convert.ToInt32(voteId));
        }

        public void RemoveVoteListener(uint handle)
        {
            Remove(handle, true);
        }

        public void DispatchEvent(int eventId, object context = null)
        {
            var snapshot = Snapshot(_events, eventId);
            if (snapshot == null)
            {
                return;
            }

            var message = new Message(eventId, context);
            foreach (var entry in snapshot)
            {
                if (entry.Removed)
                {
                    continue;
                }

                try
                {
                    entry.OnEvent(message);
                }
                catch (Exception e)
                {
                    Logger.Error(Tag, "Listener of event {0} failed: {1}", eventId, e);
                }
            }
        }

        public void DispatchEvent(Enum eventId, object context = null)
        {
            DispatchEvent(Convert.ToInt32(eventId), context);
        }

        public bool DispatchVote(int voteId, object context = null)
        {
            var snapshot = Snapshot(_votes, voteId);
            if (snapshot == null)
            {
                return true;
            }

            var message = new Message(voteId, context);
            var result = true;
            foreach (var entry in snapshot)
            {
                if (entry.Removed)
                {
                    continue;
                }

                try
                {
                    result &= entry.OnVote(message);
                }
                catch (Exception e)
                {
                    Logger.Error(Tag, "Listener of vote {0} failed: {1}", voteId, e);
                }
            }

            return result;
        }

        public bool DispatchVote(Enum voteId, object context = null)
        {
            return DispatchVote(Convert.ToInt32(voteId), context);
        }

        private uint Add(Entry entry)
        {
            lock (_lock)
            {
                do
                {
                    _lastHandle++;
                } while (_lastHandle == 0 || _handles.ContainsKey(_lastHandle));

                entry.Handle = _lastHandle;
                _handles.Add(entry.Handle, entry);
                var table = entry.IsVote ? _votes : _events;
                if (!table.TryGetValue(entry.Id, out var list))
                {
                    list = new List<Entry>();
                    table.Add(entry.Id, list);
                }

                list.Add(entry);
                return entry.Handle;
            }
        }

        private void Remove(uint handle, bool isVote)
        {
            lock (_lock)
            {
                if (!_handles.TryGetValue(handle, out var entry) || entry.IsVote != isVote)
                {
                    return;
                }

                _handles.Remove(handle);
                entry.Removed = true;
                var table = isVote ? _votes : _events;
                if (table.TryGetValue(entry.Id, out var list))
                {
                    list.Remove(entry);
                    if (list.Count == 0)
                    {
                        table.Remove(entry.Id);
                    }
                }
            }
        }

        private Entry[] Snapshot(Dictionary<int, List<Entry>> table, int id)
        {
            lock (_lock)
            {
                return table.TryGetValue(id, out var list) ? list.ToArray() : null;
            }
        }
    }
}
