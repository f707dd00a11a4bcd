/*
 * Matches resource-gain events against the resource type set in the trigger's arguments. On a
 * match, it returns the type and the amount added.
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
    /// 增加资源
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.AddResource)]
    public class UTAddResource : UniversalTrigger<UTAAddResource, UTRAddResource>
    {
        public UTAddResource(UTAAddResource args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        /// <summary>
        /// Listens only to ResourcesAddRefresh, whose context is cast to ResourceAddedEventContext
        /// below.
        /// </summary>
        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.ResourcesAddRefresh;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRAddResource result)
        {
            // This is a direct cast, so a context of another type throws InvalidCastException
            // instead of being rejected. A null context throws on the next line.
            var eventContext = (ResourceAddedEventContext) e.GetContext();

            // The comparison is exact. Unlike the goods filters, a ResourceType of 0 in the
            // arguments is not a wildcard and only matches events whose type is also 0.
            if (eventContext.ResourceType != GetTypedArgs().ResourceType)
            {
                result = null;
                return false;
            }
            
            result = new UTRAddResource()
            {
                ResourceType = eventContext.ResourceType,
                DeltaValue = eventContext.DeltaValue
            };

            return true;
        }
    }
}
