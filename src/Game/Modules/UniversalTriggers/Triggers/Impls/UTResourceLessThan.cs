/*
 * Trigger that matches ResourcesSubRefresh events when the named resource's new value falls below
 * the threshold in its args, and reports the resource type and its current value.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.ResourceLessThan)]
    public class UTResourceLessThan : UniversalTrigger<UTAResourceLessThan, UTRResourceLessThan>
    {
        public UTResourceLessThan(UTAResourceLessThan args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.ResourcesSubRefresh
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRResourceLessThan result)
        {
            // This is a direct cast, so a context that isn't a ResourceConsumedEventContext throws
            // rather than returning false.
            var context = (ResourceConsumedEventContext) e.GetContext();
            // Events for other resource types are ignored.
            if (context.ResourceType != GetTypedArgs().ResourceType)
            {
                result = null;
                return false;
            }

            // The value must be strictly below the threshold: with Threshold 10, a new value of 10
            // is rejected and 9 matches.
            if (context.NewValue >= GetTypedArgs().Threshold)
            {
                result = null;
                return false;
            }
            
            result = new UTRResourceLessThan
            {
                ResourceType = context.ResourceType,
                Current = context.NewValue
            };
            return true;
        }
    }
}
