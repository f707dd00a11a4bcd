/*
 * Root of all trigger handlers. It holds a priority that is fixed at construction and read back
 * through GetPriority, and it declares the async Invoke that every concrete handler implements.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Triggers;
using System.Threading;

namespace Hotfix.Game.Modules.UniversalTriggers.Handlers
{
    public abstract class UniversalTriggerHandler
    {
        private readonly TriggerPriorityDef _priority;

        protected UniversalTriggerHandler(TriggerPriorityDef priority = TriggerPriorityDef.Normal)
        {
            _priority = priority;
        }

        public abstract UniTask Invoke(IUniversalTrigger trigger, CancellationToken cancellationToken);

        public TriggerPriorityDef GetPriority()
        {
            return _priority;
        }

        public override string ToString()
        {
            // Default label for handlers that don't override ToString.
            return "Unnamed Handler.";
        }
    }
}
