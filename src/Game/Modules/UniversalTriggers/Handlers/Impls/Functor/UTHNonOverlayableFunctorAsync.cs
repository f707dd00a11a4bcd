/*
 * Two handlers that wrap a delegate so a plain method can stand where a UniversalTriggerHandler is
 * expected. Both convert implicitly from a delegate with Normal priority, and UTHFunctor can be
 * made no other way because its constructor is private. UTHNonOverlayableFunctorAsync waits
 * through UTHNonOverlayableCtrl for an empty in-layer before running its async delegate, while
 * UTHFunctor runs its Action synchronously.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor
{
    public class UTHNonOverlayableFunctorAsync : UTHAsynchronisation
    {
        private readonly Func<IUniversalTrigger, CancellationToken, UniTask> _action;

        public UTHNonOverlayableFunctorAsync(Func<IUniversalTrigger, CancellationToken, UniTask> action,
            TriggerPriorityDef priority = TriggerPriorityDef.Normal)
            : base(priority)
        {
            _action = action;
        }

        protected override async UniTask OnInvoke(IUniversalTrigger trigger, CancellationToken token)
        {
            // A null delegate ends the handler at once, without waiting for the in-layer to empty.
            if (_action == null)
            {
                return;
            }

            var nonOverlayableCtrl = new UTHNonOverlayableCtrl(token);
            await nonOverlayableCtrl.WaitUntilAvailable();
            // Runs only after the in-layer count has been seen at zero; a cancelled token ends the
            // wait before the delegate runs.
            await _action(trigger, token);
        }

        public static implicit operator UTHNonOverlayableFunctorAsync(
            Func<IUniversalTrigger, CancellationToken, UniTask> action)
        {
            return new UTHNonOverlayableFunctorAsync(action);
        }

        public override string ToString()
        {
            return $"[{nameof(UTHNonOverlayableFunctorAsync)}: {_action.Method.Name}]";
        }
    }

    public class UTHFunctor : UTHSynchronisation
    {
        private readonly Action<IUniversalTrigger> _action;

        private UTHFunctor(Action<IUniversalTrigger> action, TriggerPriorityDef priority = TriggerPriorityDef.Normal)
            : base(priority)
        {
            _action = action;
        }

        protected override void OnInvoke(IUniversalTrigger trigger)
        {
            // A null Action is skipped; the trigger is handled synchronously through
            // UTHSynchronisation.
            _action?.Invoke(trigger);
        }

        public static implicit operator UTHFunctor(Action<IUniversalTrigger> action)
        {
            return new UTHFunctor(action);
        }

        public override string ToString()
        {
            return $"[{nameof(UTHFunctor)}: {_action.Method.Name}]";
        }
    }
}
