/*
 * Base for synchronous handlers: Invoke runs OnInvoke inline and returns an already completed
 * task, so the cancellation token is never passed on and awaiting callers continue straight away.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers.Impls
{
    public abstract class UTHSynchronisation : UniversalTriggerHandler
    {
        protected UTHSynchronisation(TriggerPriorityDef priority = TriggerPriorityDef.Normal) : base(priority)
        {
        }

        public override UniTask Invoke(IUniversalTrigger trigger, CancellationToken cancellationToken)
        {
            OnInvoke(trigger);
            return UniTask.CompletedTask;
        }

        protected abstract void OnInvoke(IUniversalTrigger trigger);
    }
}
