/*
 * Matches resource-spend events against the resource type in the trigger's arguments. On a match,
 * it reports the type and the amount consumed.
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
    /// <summary>
    /// 消耗资源
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.ConsumeResource)]
    public class UTConsumeResource : UniversalTrigger<UTAConsumeResource, UTRConsumeResource>
    {
        public UTConsumeResource(UTAConsumeResource args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Listens only to ResourcesSubRefresh, whose context is cast to
            // ResourceConsumedEventContext below.
            yield return EventIdDef.ResourcesSubRefresh;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRConsumeResource result)
        {
            // This is a direct cast, so any other context type throws InvalidCastException, and a
            // null context throws NullReferenceException on the next line.
            var eventContext = (ResourceConsumedEventContext) e.GetContext();

            // The type must match exactly; 0 in the arguments is not treated as any type.
            if (eventContext.ResourceType != GetTypedArgs().ResourceType)
            {
                result = null;
                return false;
            }
            
            // DeltaValue is passed through exactly as the event supplied it, with no sign change
            // or scaling.
            result = new UTRConsumeResource()
            {
                ResourceType = eventContext.ResourceType,
                DeltaValue = eventContext.DeltaValue
            };

            return true;
        }
    }
}
