/*
 * Base for asynchronous handlers: Invoke forwards the trigger and token to OnInvoke, and its task
 * completes only when OnInvoke's work does, so callers awaiting a handler wait for all of it.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls
{
    public abstract class UTHAsynchronisation : UniversalTriggerHandler
    {
        protected UTHAsynchronisation(TriggerPriorityDef priority = TriggerPriorityDef.Normal) : base(priority)
        {
        }

        public override async UniTask Invoke(IUniversalTrigger trigger, CancellationToken cancellationToken)
        {
            await OnInvoke(trigger, cancellationToken);
        }

        protected abstract UniTask OnInvoke(IUniversalTrigger trigger, CancellationToken token);
    }
}
