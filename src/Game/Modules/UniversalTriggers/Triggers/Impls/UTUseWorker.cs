/*
 * Trigger that matches WorkerUse events whose context is a Worker, optionally limited to one
 * worker id, and reports the worker's Id.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.UseWorker)]
    public class UTUseWorker : UniversalTrigger<UTAUseWorker, UTRUseWorker>
    {
        public UTUseWorker(UTAUseWorker args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.WorkerUse
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRUseWorker result)
        {
            // A null or non-Worker context is rejected with a null result.
            if (!(e.GetContext() is Worker worker))
            {
                result = null;
                return false;
            }

            // A WorkerId of 0 in the args accepts any worker; otherwise the worker's Id must
            // match, so WorkerId 2 ignores worker 3.
            if (GetTypedArgs().WorkerId != 0 && GetTypedArgs().WorkerId != worker.Id)
            {
                result = null;
                return false;
            }

            result = new UTRUseWorker
            {
                WorkerId = worker.Id
            };
            return true;
        }
    }
}
