/*
 * Creates triggers by type id, listens on the game event dispatcher for the events each trigger
 * cares about, and runs the handlers of triggers whose condition passes. Trigger classes are found
 * once by reflection and built with Activator from the args and handler. On each event, passing
 * triggers are cloned into a synchronous or an asynchronous queue according to their handler kind.
 * The synchronous queue is drained right after the event. The asynchronous queue is drained by a
 * loop that restarts each frame its source is missing or cancelled. Both queues run highest
 * priority first, one handler at a time, and publish their progress through the waiting and
 * running lists.
 */
#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Extensions.Attribute;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using Logger = vFrame.Core.Loggers.Logger;

#endregion

namespace Hotfix.Game.Modules.UniversalTriggers
{
    public class UniversalTriggerModule : ModuleBase, IEventListener
    {
        /// <summary>
        /// Every trigger created through AddTrigger; removal and deactivation dispose what is
        /// listed here.
        /// </summary>
        private readonly List<UniversalTrigger> _triggers = new List<UniversalTrigger>();
        /// <summary>
        /// Maps an event id to the triggers interested in it; OnEvent reads only this table to find
        /// candidates.
        /// </summary>
        private readonly EventTriggerTable _eventTriggers = new EventTriggerTable();
        /// <summary>
        /// One dispatcher listener handle per event id, however many triggers share that event, so
        /// the listener is added once and removed when the last interested trigger goes.
        /// </summary>
        private readonly EventHandleTable _eventHandles = new EventHandleTable();

        /// <summary>
        /// Sync handlers collected by OnEvent; SortAndSwapHandlers sorts them and moves them into
        /// the to-process list before they run.
        /// </summary>
        private readonly List<IUniversalTriggerEventHandler> _syncTriggeredHandlers =
            new List<IUniversalTriggerEventHandler>();

        private readonly List<IUniversalTriggerEventHandler> _syncToProcessHandlers =
            new List<IUniversalTriggerEventHandler>();

        /// <summary>
        /// Same pair as the sync lists, but filled by OnEvent and drained by the per-frame async
        /// loop.
        /// </summary>
        private readonly List<IUniversalTriggerEventHandler> _asyncTriggeredHandlers =
            new List<IUniversalTriggerEventHandler>();

        private readonly List<IUniversalTriggerEventHandler> _asyncToProcessHandlers =
            new List<IUniversalTriggerEventHandler>();

        /// <summary>
        /// Held in a field so every Sort call reuses one delegate instead of converting the method
        /// group each time.
        /// </summary>
        private readonly Comparison<IUniversalTriggerEventHandler> _triggerComparison = SortTrigger;

        /// <summary>
        /// Triggers taken for the current pass that have not started; each moves to
        /// _runningTriggers when its handler begins.
        /// </summary>
        private readonly List<UniversalTrigger> _waitingTriggers = new List<UniversalTrigger>();
        private readonly List<UniversalTrigger> _runningTriggers = new List<UniversalTrigger>();

        /// <summary>
        /// Filled once in the static constructor and shared by all module instances.
        /// </summary>
        private static readonly TriggerTypeTable TriggerTypeMap;
        /// <summary>
        /// Token source for the sync path; CancelTriggeredHandlers leaves it alone and cancels only
        /// the async source.
        /// </summary>
        private readonly CancellationTokenSource _syncSource = new CancellationTokenSource();
        /// <summary>
        /// Null means the async loop must create a fresh source and start a new processing loop on
        /// its next frame.
        /// </summary>
        private CancellationTokenSource _asyncSource = null;


        #region External Call

        public IUniversalTrigger AddTrigger(TriggerTypeDef triggerType, UniversalTriggerArgs triggerArgs,
            UniversalTriggerHandler handler)
        {
            return AddTriggerInternal(triggerType, triggerArgs, handler);
        }

        public IUniversalTrigger AddTrigger(TriggerTypeDef triggerType, UniversalTriggerArgs triggerArgs,
            Func<IUniversalTrigger, CancellationToken, UniTask> handler)
        {
            // The delegate is converted to UTHFunctorAsync so it can share AddTriggerInternal with
            // the other overloads.
            return AddTriggerInternal(triggerType, triggerArgs, (UTHFunctorAsync) handler);
        }

        public IUniversalTrigger AddTrigger(TriggerTypeDef triggerType, UniversalTriggerArgs triggerArgs,
            Action<IUniversalTrigger> handler)
        {
            return AddTriggerInternal(triggerType, triggerArgs, (UTHFunctor) handler);
        }

        public IUniversalTrigger AddTrigger(UniversalTriggerContext context)
        {
            return AddTriggerInternal(context.TriggerType, context.TriggerArgs, context.Handler);
        }

        public bool RemoveTrigger(IUniversalTrigger trigger)
        {
            // A null trigger or one that is not a UniversalTrigger yields false; otherwise it is
            // unregistered and disposed even when it is not in _triggers, and the result only
            // reports the list removal.
            return RemoveTriggerInternal(trigger as UniversalTrigger);
        }

        public void CancelTriggeredHandlers()
        {
            // Affects only async handlers; queued and running sync handlers are not cancelled.
            CancelTriggeredHandlersInternal();
        }

        public IList<UniversalTrigger> GetRunningTriggers()
        {
            // Returns the live list, so callers see it change as handlers start and finish.
            return _runningTriggers;
        }

        public IList<UniversalTrigger> GetWaitingTriggers()
        {
            return _waitingTriggers;
        }

        #endregion


        #region Module Callback

        /// <summary>
        /// Scans the assembly holding UniversalTrigger for assignable types carrying
        /// UniversalTriggerTypeAttribute; types without the attribute are skipped, and if two types
        /// claim the same id the later one in GetTypes order wins through the indexer.
        /// </summary>
        static UniversalTriggerModule()
        {
            TriggerTypeMap = new TriggerTypeTable();

            var triggerBaseType = typeof(UniversalTrigger);
            var logicAssemblyTypes = triggerBaseType.Assembly.GetTypes();
            var subTypes = logicAssemblyTypes.Where(v => triggerBaseType.IsAssignableFrom(v));
            foreach (var subType in subTypes)
            {
                var attr = subType.GetCustomAttributeEx<UniversalTriggerTypeAttribute>(false);
                if (attr == null) continue;
                TriggerTypeMap[attr.GetTriggerType()] = subType;
            }
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            // Not awaited; the loop keeps running until the module's destroy token is cancelled.
            StartUpdateAsynchronisationQueue().Forget();
        }

        protected override void OnDeactivate()
        {
            // Only registered triggers are removed here; handlers already queued or running are
            // not touched.
            RemoveAllTriggers();
            base.OnDeactivate();
        }

        #endregion


        #region Update In Module

        private async UniTaskVoid ProcessSynchronisationQueue()
        {
            // Runs on every event, even when nothing passed; SortAndSwapHandlers then returns at
            // once on the empty list.
            await SortAndSwapHandlers(_syncTriggeredHandlers, _syncToProcessHandlers);
            await RunWaitingProcessHandlers(_syncToProcessHandlers, _syncSource);
        }

        private async UniTaskVoid StartUpdateAsynchronisationQueue()
        {
            var moduleToken = GetDestroyToken();
            while (true)
            {
                // On destroy, cancelling the async source stops the current processing loop before
                // this loop exits.
                if (moduleToken.IsCancellationRequested)
                {
                    _asyncSource?.Cancel();
                    _asyncSource = null;
                    break;
                }

                // True after a cancel or on the first frame, so a cancelled async loop is replaced
                // one frame later with a new source.
                if (RenewAsyncCancellationSourceIfNeed())
                {
                    UpdateAsynchronisationQueueInternal(_asyncSource).Forget();
                }

                // SuppressCancellationThrow lets destroy end the wait quietly; the next pass then
                // sees the cancelled token and breaks.
                await UniTask.WaitForEndOfFrame(moduleToken).SuppressCancellationThrow();
            }
        }

        private bool RenewAsyncCancellationSourceIfNeed()
        {
            if (_asyncSource == null)
            {
                _asyncSource = new CancellationTokenSource();
                return true;
            }

            if (_asyncSource.IsCancellationRequested)
            {
                _asyncSource = new CancellationTokenSource();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Bound to the source it was started with, so replacing _asyncSource does not stop this
        /// loop; only cancelling that source does.
        /// </summary>
        private async UniTaskVoid UpdateAsynchronisationQueueInternal(CancellationTokenSource source)
        {
            while (true)
            {
                if (source.IsCancellationRequested)
                {
                    return;
                }

                await SortAndSwapHandlers(_asyncTriggeredHandlers, _asyncToProcessHandlers);
                await RunWaitingProcessHandlers(_asyncToProcessHandlers, source);
                await UniTask.WaitForEndOfFrame(source.Token);
            }
        }

        #endregion


        #region Internal Call

        /// <summary>
        /// This unregisters triggers from the event tables, removes their dispatcher listeners and
        /// disposes them.
        /// </summary>
        private void RemoveAllTriggers()
        {
            // UnregisterTrigger changes only the event tables, not _triggers, so iterating
            // _triggers here is allowed; the list is cleared afterwards.
            foreach (var trigger in _triggers)
            {
                UnregisterTrigger(trigger);
                trigger.Dispose();
            }

            _triggers.Clear();
        }

        private IUniversalTrigger AddTriggerInternal(TriggerTypeDef triggerType, UniversalTriggerArgs triggerArgs,
            UniversalTriggerHandler handler)
        {
            if (!TriggerTypeMap.TryGetValue(triggerType, out var type))
            {
                throw new InvalidOperationException("Unhandled trigger type: " + triggerType);
            }

            if (!typeof(UniversalTrigger).IsAssignableFrom(type))
            {
                throw new InvalidOperationException("Type(" + type.FullName + ") is not assignable from UniversalTrigger.");
            }

            // The trigger type needs a constructor taking the args and handler; a result that is
            // not a UniversalTrigger becomes null and is rejected below.
            var trigger = Activator.CreateInstance(type, triggerArgs, handler) as UniversalTrigger;
            if (null == trigger)
            {
                throw new InvalidOperationException("Create trigger failed, type: " + triggerType);
            }

            // Registering first means a failed registration leaves the trigger out of _triggers.
            RegisterTrigger(trigger);
            _triggers.Add(trigger);
            return trigger;
        }

        private bool RemoveTriggerInternal(UniversalTrigger trigger)
        {
            if (trigger == null)
            {
                return false;
            }

            UnregisterTrigger(trigger);
            trigger.Dispose();
            return _triggers.Remove(trigger);
        }

        private void CancelTriggeredHandlersInternal()
        {
            // Cancelling fires the callbacks registered in RunWaitingProcessHandlers, which drop
            // the running trigger and log the rest; nulling lets the async loop make a new source
            // next frame.
            _asyncSource?.Cancel();
            _asyncSource = null;

            _asyncTriggeredHandlers.Clear();
            _asyncToProcessHandlers.Clear();
            // _runningTriggers is not cleared here; the cancel callback and the finally block
            // remove the one in progress.
            _waitingTriggers.Clear();
        }

        #endregion


        #region External Event

        private void RegisterTrigger(UniversalTrigger trigger)
        {
            var eventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            var events = trigger.GetInterestEvents();
            foreach (var ed in events)
            {
                // Only the first trigger interested in an event id adds a dispatcher listener.
                if (!_eventHandles.TryGetValue(ed, out _))
                {
                    _eventHandles[ed] = eventDispatcher.AddEventListener(this, (int) ed);
                }

                if (!_eventTriggers.TryGetValue(ed, out var triggerList))
                {
                    triggerList = _eventTriggers[ed] = new List<IUniversalTriggerEventHandler>();
                }

                var item = trigger as IUniversalTriggerEventHandler;
                triggerList.Add(item);
            }
        }

        private void UnregisterTrigger(UniversalTrigger trigger)
        {
            var eventDispatcher = Singleton<global::Game.GameApp>.Instance().GetEventDispatcher();
            var events = trigger.GetInterestEvents();
            foreach (var ed in events)
            {
                if (!_eventTriggers.TryGetValue(ed, out var triggers))
                {
                    continue;
                }

                var item = trigger as IUniversalTriggerEventHandler;
                triggers.Remove(item);
                // While other triggers still need this event the listener stays; once the list is
                // empty the listener and its handle are dropped, though the empty list stays in
                // _eventTriggers.
                if (triggers.Count > 0)
                {
                    continue;
                }

                if (_eventHandles.TryGetValue(ed, out var handleId))
                {
                    eventDispatcher.RemoveEventListener(handleId);
                }

                _eventHandles.Remove(ed);
            }
        }

        public void OnEvent(IEvent e)
        {
            if (!_eventTriggers.TryGetValue((EventIdDef) e.GetEventID(), out var triggerList))
            {
                return;
            }

            // Walks from the last registered trigger back to the first, so that is the order
            // passing triggers enter the queues before sorting.
            for (var i = triggerList.Count - 1; i >= 0; i--)
            {
                var trigger = triggerList[i];
                if (!trigger.HandleEvent(e))
                {
                    continue;
                }

                var tr = trigger as UniversalTrigger;
                Logger.Info(LogTagDef.Trigger, "Trigger condition passed: {0}, frame: {1}", tr.Dump(), Time.frameCount);
                var handler = tr.GetHandler();
                // A passing trigger whose handler is neither kind is logged but never queued.
                if (handler is UTHSynchronisation) // sync handler
                {
                    _syncTriggeredHandlers.Add(trigger.Clone());
                    continue;
                }
                
                if (handler is UTHAsynchronisation) // async handler
                {
                    _asyncTriggeredHandlers.Add(trigger.Clone());
                }
            }

            // Not awaited; the sync pass runs synchronously until its first real await, so sync
            // handlers usually start inside the event dispatch.
            ProcessSynchronisationQueue().Forget();
        }

        #endregion


        #region Priority Wrapper

        /// <summary>
        /// Appends to whatever is still in the to-process list, so leftovers run before this batch.
        /// </summary>
        private async UniTask SortAndSwapHandlers(List<IUniversalTriggerEventHandler> triggeredHandlers,
            List<IUniversalTriggerEventHandler> toProcessHandlers)
        {
            if (triggeredHandlers.Count <= 0)
            {
                return;
            }

            Logger.Info(LogTagDef.Trigger, "Sort triggers, count: {0} {1}", triggeredHandlers.Count,
                string.Join("",
                    triggeredHandlers.OfType<UniversalTrigger>().Select(v => "\n - " + v.Dump()).ToArray()));
            triggeredHandlers.Sort(_triggerComparison);
            toProcessHandlers.AddRange(triggeredHandlers);
            triggeredHandlers.Clear();
            // Nothing awaits here, so the task completes synchronously.
            await UniTask.CompletedTask;
        }

        /// <summary>
        /// Takes IList so both queues fit; only UniversalTrigger items survive OfType.
        /// </summary>
        private async UniTask RunWaitingProcessHandlers(IList toProcessHandlers, CancellationTokenSource tokenSource)
        {
            if (toProcessHandlers.Count <= 0)
            {
                return;
            }

            var toProcess = toProcessHandlers.OfType<UniversalTrigger>().ToList();
            // The snapshot and clear let triggers queued while handlers run wait for the next pass
            // instead of joining this one.
            toProcessHandlers.Clear();
            _waitingTriggers.AddRange(toProcess);
            for (var i = 0; i < toProcess.Count; i++)
            {
                // On cancel the rest of the snapshot is skipped; for the async path
                // CancelTriggeredHandlers has already cleared _waitingTriggers.
                if (tokenSource.IsCancellationRequested)
                {
                    break;
                }

                var trigger = toProcess[i];
                Logger.Info(LogTagDef.Trigger, "Trigger processing: {0}, frame: {1}", trigger.Dump(), Time.frameCount);
                // The list and current index are passed so the callback knows which trigger is
                // running; disposing after each handler stops the callback firing for finished
                // triggers.
                using (tokenSource.Token.Register(HandleCancelTriggers, (toProcess, i)))
                {
                    try
                    {
                        _waitingTriggers.Remove(trigger);
                        _runningTriggers.Add(trigger);
                        await trigger.HandlerTrigger(tokenSource.Token);
                    }
                    catch (OperationCanceledException)
                    {
                        // not print stack trace info
                        break;
                    }
                    catch (Exception e)
                    {
                        // Other exceptions are logged and the loop goes on to the next trigger;
                        // only cancellation ends the pass.
                        Logger.Error(LogTagDef.Trigger, "Exception occured during trigger callback: {0}", e);
                    }
                    finally
                    {
                        _runningTriggers.Remove(trigger);
                    }
                }
            }
        }

        private void HandleCancelTriggers(object data)
        {
            // Unpacks the tuple registered in RunWaitingProcessHandlers.
            var (triggers, index) = ((List<UniversalTrigger>, int)) data;
            _runningTriggers.Remove(triggers[index]);
            PrintOutRemainingTriggers(triggers, index);
        }

        private static void PrintOutRemainingTriggers(List<UniversalTrigger> triggers, int fromIndex)
        {
            // Lists only triggers after the current one: with four triggers cancelled at index 1,
            // indices 2 and 3 are logged.
            var remainTriggers = triggers.Skip(fromIndex + 1).Select(v => v.Dump());
            Logger.Info(LogTagDef.Trigger, "Triggered handlers canceled, frame: {0}, triggers: \n -{1}", Time.frameCount,
                string.Join("\n -", remainTriggers));
        }

        #endregion


        #region Utilities

        /// <summary>
        /// Negating CompareTo gives descending priority: a=5, b=3 gives 1, negated to -1, so a
        /// comes first. List.Sort is unstable, so equal priorities keep no set order.
        /// </summary>
        private static int SortTrigger(IUniversalTriggerEventHandler a, IUniversalTriggerEventHandler b)
        {
            int priorityA = (int) a.GetPriority();
            int priorityB = (int) b.GetPriority();
            int comparePriority = priorityA.CompareTo(priorityB);
            return -comparePriority;
        }

        #endregion


        #region Type Definition

        /// <summary>
        /// Named dictionary types keep the field declarations short.
        /// </summary>
        private class EventTriggerTable : Dictionary<EventIdDef, List<IUniversalTriggerEventHandler>>
        {
        }

        private class EventHandleTable : Dictionary<EventIdDef, uint>
        {
        }

        private class TriggerTypeTable : Dictionary<TriggerTypeDef, Type>
        {
        }

        #endregion
    }
}
