/*
 * Wraps a delegate that takes a trigger and a cancellation token as an async handler. OnInvoke
 * awaits the delegate, or finishes at once when none was given. The priority is handed to the
 * UTHAsynchronisation base.
 */
using System;
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls.Functor
{
    public class UTHFunctorAsync : UTHAsynchronisation
    {
        readonly Func<IUniversalTrigger, CancellationToken, UniTask> _action;

        public UTHFunctorAsync(Func<IUniversalTrigger, CancellationToken, UniTask> action, TriggerPriorityDef priority = TriggerPriorityDef.Normal) : base(priority) {
            _action = action;
        }

        protected override async UniTask OnInvoke(IUniversalTrigger trigger, CancellationToken token) {
            if (_action == null) {
                return;
            }

            await _action(trigger, token);
        }

        /// <summary>
        /// Lets a lambda or method group convert to this handler directly. Such conversions always
        /// use Normal priority, so call the constructor to get another priority.
        /// </summary>
        public static implicit operator UTHFunctorAsync(Func<IUniversalTrigger, CancellationToken, UniTask> action) {
            return new UTHFunctorAsync(action);
        }

        public override string ToString() {
            return $"[{nameof(UTHFunctorAsync)}: {_action.Method.Name}]";
        }
    }
}
