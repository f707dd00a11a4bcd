/*
 * Binds the public instance methods of a container object to the game's event dispatcher.
 * RegisterEvents finds them by reflection, reads their Event and Vote attributes, and adds a
 * dispatcher listener for each event id that calls the method on the container. The handles the
 * dispatcher returns are kept per event id, so UnregisterEvents can remove exactly these
 * listeners. Event and vote handlers are tracked apart, so one event id can have one of each.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Game;
using Game.Constant;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.Base.Extensions.Member;

using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Engine.Base.Components
{
    public class EventListener<T> where T : class
    {
        private readonly T _container;
        /// <summary>
        /// Maps an event id to its dispatcher handle, allowing at most one event handler per id for
        /// each listener.
        /// </summary>
        private readonly Dictionary<int, uint> _eventHandles = new Dictionary<int, uint>();
        private readonly Dictionary<int, uint> _voteHandles = new Dictionary<int, uint>();

        public EventListener(T container)
        {
            _container = container;
        }

        private void TryAddEventListener(Type containerType, MethodInfo method)
        {
            // Looked up through the cached extension, keyed by the container's runtime type and
            // the method name.
            var attributes = containerType.GetCustomAttributesEx<EventAttribute>(method, false);
            if (attributes == null)
            {
                return;
            }

            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            foreach (var attribute in attributes)
            {
                var eventId = attribute.GetEventId();
                // The first method found for an id keeps it, and later ones are logged and
                // skipped. Which one wins follows the order of methods from GetMethodsEx.
                if (_eventHandles.ContainsKey(eventId))
                {
                    Logger.Error(
                        LogTagDef.Game,
                        "RegisterEvents Type:{0}, There is a duplicate eventId:{1} method:{2}",
                        containerType, eventId, method.Name
                    );
                }
                else
                {
                    var paramInfos = method.GetParameters();

                    Logger.Debug(
                        LogTagDef.Game,
                        "RegisterEvents eventId:{0} methodName:{1}",
                        eventId, method.Name);

                    // The handler is called with the event as its single argument. The method must
                    // take exactly one parameter that accepts it, or Invoke throws at dispatch
                    // time.
                    var functionIndex = dispatcher.AddEventListener((e) =>
                    {
                        method.Invoke(_container, new object[] { e });
                    }, eventId);

                    _eventHandles[eventId] = functionIndex;
                }
            }
        }

        private void TryAddVoteListener(Type containerType, MethodInfo method)
        {
            var attributes = containerType.GetCustomAttributesEx<VoteAttribute>(method, false);
            if (attributes == null)
            {
                return;
            }

            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            foreach (var attribute in attributes)
            {
                var eventId = attribute.GetEventId();
                if (_voteHandles.ContainsKey(eventId))
                {
                    Logger.Error(
                        LogTagDef.Game,
                        "RegisterVotes Type:{0}, There is a duplicate eventId:{1} method:{2}",
                        containerType, eventId, method.Name
                    );
                }
                else
                {
                    var paramInfos = method.GetParameters();

                    Logger.Debug(
                        LogTagDef.Game,
                        "RegisterVotes eventId:{0} methodName:{1}",
                        eventId, method.Name);

                    // The return value is cast to bool, so a vote method must return bool.
                    var functionIndex = dispatcher.AddVoteListener((e) =>
                        (bool)method.Invoke(_container, new object[] { e }), eventId);
                    _voteHandles[eventId] = functionIndex;
                }
            }
        }

        /// <summary>
        /// depth is how many class levels are searched, from the runtime type upward. A depth of 1
        /// takes only methods declared on the runtime type itself.
        /// </summary>
        public void RegisterEvents(int depth)
        {
            // Clearing drops the handles of an earlier registration without removing those
            // listeners from the dispatcher. UnregisterEvents has to run before registering again.
            _eventHandles.Clear();
            _voteHandles.Clear();
            var type = _container.GetType();

            var methods = type.GetMethodsEx(
                BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public,
                depth
            );

            foreach (var method in methods)
            {
                if (method.IsPublic)
                {
                    Logger.Debug(
                        LogTagDef.Game,
                        "EventListener Try bind method:{0}  IsPublic:{1}",
                        method.Name, method.IsPublic
                    );
                    TryAddEventListener(type, method);
                    TryAddVoteListener(type, method);
                }
            }
        }

        /// <summary>
        /// Removes the listeners added by the last RegisterEvents. A second call does nothing,
        /// since the maps are empty afterwards.
        /// </summary>
        public void UnregisterEvents()
        {
            var dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            foreach (var handle in _eventHandles)
            {
                dispatcher.RemoveEventListener(handle.Value);
            }

            foreach (var handle in _voteHandles)
            {
                dispatcher.RemoveVoteListener(handle.Value);
            }

            _eventHandles.Clear();
            _voteHandles.Clear();
        }
    }
}
