/*
 * Keeps one badge tree node's value in step with game state. The constructor subscribes to the
 * subclass's interest events. Each such event, like InitialLoad, recomputes GetValue and writes it
 * to the node, and Dispose removes the listeners. Callers call InitialLoad once after
 * construction, since nothing is written to the node before the first event otherwise.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Badge
{
    public abstract class BadgeTrigger : IDisposable, IEventListener
    {
        private readonly BadgeTreeNode _node;
        private readonly List<uint> _eventHandles;
        /// <summary>
        /// Opaque data passed in at construction, exposed to subclasses through GetContext.
        /// </summary>
        private readonly object _context;

        /// <summary>
        /// Subscription happens inside this base constructor, so GetInterestEvents runs before any
        /// derived constructor body.
        /// </summary>
        protected BadgeTrigger(BadgeTreeNode node, object context)
        {
            _node = node;
            _eventHandles = new List<uint>();
            _context = context;
            SubscribeEvents();
        }

        public void InitialLoad()
        {
            var value = GetValue();
            _node.SetValue(value);
        }

        public void Dispose()
        {
            UnsubscribeEvents();
        }

        protected abstract IReadOnlyCollection<EventIdDef> GetInterestEvents();

        protected abstract int GetValue();

        protected abstract object GetCustomValue();

        protected object GetContext()
        {
            return _context;
        }

        protected T GetModule<T>() where T : ModuleBase
        {
            var moduleManager = HotfixApp.Instance().GetModuleManager();
            return moduleManager.GetModule<T>();
        }

        private void SubscribeEvents()
        {
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            var events = GetInterestEvents();
            foreach (var eventId in events)
            {
                var handle = eventDispatcher.AddEventListener(this, (int) eventId);
                _eventHandles.Add(handle);
            }
        }

        private void UnsubscribeEvents()
        {
            var eventDispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            // With no dispatcher there is nothing to remove the listeners from, and the handles
            // are kept.
            if (eventDispatcher == null)
                return;

            foreach (var handle in _eventHandles)
            {
                eventDispatcher.RemoveEventListener(handle);
            }

            _eventHandles.Clear();
        }

        public void OnEvent(IEvent e)
        {
            var value = GetValue();
            _node.SetValue(value);
        }
    }
}
