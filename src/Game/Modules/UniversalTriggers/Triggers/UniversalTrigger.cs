/*
 * Defines the base of every universal trigger and the attribute that tags trigger classes with a
 * trigger type. The non-generic base holds the handler to run when the trigger fires and provides
 * priority and a debug dump. The generic base adds typed args and a stored result. An event
 * reaches HandleEvent, where the subclass's OnHandleEvent decides whether it matches and sets the
 * result; HandlerTrigger then passes the trigger, carrying that result, to its handler.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results;
using System;
using System.Collections.Generic;
using System.Threading;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers
{
    /// <summary>
    /// Untyped view that lets callers hold and run triggers of mixed argument and result types.
    /// </summary>
    public abstract class UniversalTrigger : IUniversalTrigger
    {
        private readonly UniversalTriggerHandler _handler;

        public abstract UniversalTriggerResult GetResult();

        public abstract T GetResult<T>() where T : UniversalTriggerResult;

        public abstract UniversalTriggerArgs GetArgs();

        public abstract T GetArgs<T>() where T : UniversalTriggerArgs;

        public abstract void Dispose();

        public abstract IEnumerable<EventIdDef> GetInterestEvents();

        protected UniversalTrigger(UniversalTriggerHandler handler)
        {
            _handler = handler;
        }

        public async UniTask HandlerTrigger(CancellationToken token)
        {
            await _handler.Invoke(this, token);
        }

        public UniversalTriggerHandler GetHandler()
        {
            return _handler;
        }

        public TriggerPriorityDef GetPriority()
        {
            // A missing handler falls back to Normal priority.
            return GetHandler()?.GetPriority() ?? TriggerPriorityDef.Normal;
        }

        public string Dump()
        {
            // Interpolation calls ToString on the args, result and handler, and a null value
            // prints as empty text.
            return $"[Type: {GetType().Name}, Priority: {GetPriority()}, Args: {GetArgs()}, Result: {GetResult()}, Handler: {GetHandler()}]";
        }
    }

    public abstract class UniversalTrigger<TArgs, TResult> : UniversalTrigger, IUniversalTriggerEventHandler
        where TArgs : UniversalTriggerArgs
        where TResult : UniversalTriggerResult
    {
        private TArgs _args;

        private TResult _result;

        protected UniversalTrigger(TArgs args, UniversalTriggerHandler handler) : base(handler)
        {
            _args = args;
        }

        protected abstract bool OnHandleEvent(IEvent e, out TResult result);

        /// <summary>
        /// After Dispose, GetArgs and GetTypedArgs return null, so a subclass handling an event
        /// afterwards would read null args.
        /// </summary>
        public override void Dispose()
        {
            _args = null;
            _result = null;
        }

        public override UniversalTriggerResult GetResult()
        {
            return _result;
        }

        public override T GetResult<T>()
        {
            return _result as T;
        }

        public override UniversalTriggerArgs GetArgs()
        {
            return _args;
        }

        public override T GetArgs<T>()
        {
            return _args as T;
        }

        protected TArgs GetTypedArgs()
        {
            return _args;
        }

        public bool HandleEvent(IEvent e)
        {
            // The stored result is overwritten on every call, including on a miss, where every
            // trigger shown sets it to null; GetResult therefore reflects only the latest event.
            return OnHandleEvent(e, out _result);
        }

        public IUniversalTriggerEventHandler Clone()
        {
            // Requires each concrete trigger to have a public constructor taking (args, handler)
            // in that order. The clone shares the same args and handler objects and copies the
            // current result reference.
            var trigger = Activator.CreateInstance(GetType(), GetArgs(), GetHandler()) as UniversalTrigger<TArgs, TResult>;
            trigger!._result = _result;
            return trigger;
        }

        /// <summary>
        /// Resolves the module through the app singleton at call time, and UTActivityOver calls it
        /// from its constructor, so the module must be registered before such a trigger is built.
        /// </summary>
        protected T GetModule<T>() where T : ModuleBase
        {
            return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }
    }

    // 通用 trigger attribute
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class UniversalTriggerTypeAttribute : Attribute
    {
        /// <summary>
        /// Because Inherited is false, a subclass of a tagged trigger class carries no trigger type
        /// unless it is tagged itself.
        /// </summary>
        private readonly TriggerTypeDef _triggerType;

        public UniversalTriggerTypeAttribute(TriggerTypeDef triggerType)
        {
            _triggerType = triggerType;
        }

        public TriggerTypeDef GetTriggerType()
        {
            return _triggerType;
        }
    }
}
