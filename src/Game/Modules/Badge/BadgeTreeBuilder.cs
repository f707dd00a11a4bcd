/*
 * Base for objects that fill a BadgeTree and rebuild it when game events arrive. The constructor
 * checks the tree and subscribes this instance to each event id from GetInterestEvents, keeping
 * the returned handles. Dispose removes those listeners before it calls OnDispose, so subclass
 * cleanup runs with no further events coming in. Derived classes supply OnEvent, BuildTree and
 * OnDispose, and reach the event dispatcher, config reader and other modules through the app
 * singletons.
 */
using System;
using System.Collections.Generic;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Hotfix.Engine;
using Hotfix.Engine.Module;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Badge
{
    public abstract class BadgeTreeBuilder : IDisposable, IEventListener
    {
        protected readonly BadgeTree Tree;
        private readonly List<uint> _eventHandles = new List<uint>();

        public abstract void OnEvent(IEvent e);

        public abstract void OnDispose();

        /// <summary>
        /// GetInterestEvents is called from here, during base construction, so overrides run before
        /// the derived constructor body and must not depend on fields it sets.
        /// </summary>
        protected BadgeTreeBuilder(BadgeTree tree)
        {
            Tree = tree ?? throw new ArgumentNullException(nameof(tree));
            RegisterEvents();
        }

        protected abstract EventIdDef[] GetInterestEvents();

        public abstract void BuildTree();

        public virtual void Dispose()
        {
            UnregisterEvents();
            OnDispose();
        }

        private void RegisterEvents()
        {
            var interestEvents = GetInterestEvents();
            var dispatcher = GetEventDispatcher();
            foreach (var eventId in interestEvents)
            {
                var handle = dispatcher.AddEventListener(this, (int) eventId);
                _eventHandles.Add(handle);
            }
        }

        private void UnregisterEvents()
        {
            var dispatcher = GetEventDispatcher();
            foreach (var handle in _eventHandles)
            {
                dispatcher.RemoveEventListener(handle);
            }
            _eventHandles.Clear();
        }

        protected static IEventDispatcher GetEventDispatcher()
        {
            return Singleton<GameApp>.Instance().GetEventDispatcher();
        }

        protected static IConfigReader GetConfigReader()
        {
            return Singleton<GameApp>.Instance().GetConfigReader();
        }

        protected T GetModule<T>() where T : ModuleBase
        {
            var moduleManager = HotfixApp.Instance().GetModuleManager();
            return moduleManager.GetModule<T>();
        }
    }
}
