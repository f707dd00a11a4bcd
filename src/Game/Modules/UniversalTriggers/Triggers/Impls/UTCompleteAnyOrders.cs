/*
 * Fires for every received order whose context is an OrderDetails and reports that order's id,
 * with no argument filter.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 完成任意订单
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.CompleteAnyOrders)]
    public class UTCompleteAnyOrders : UniversalTrigger<UniversalTriggerArgs, UTRCompleteAnyOrders>
    {
        public UTCompleteAnyOrders(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Subscribes to RecvOrder only.
            yield return EventIdDef.RecvOrder;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRCompleteAnyOrders result)
        {
            // This is a safe cast, so a null or differently typed context yields no match instead
            // of an exception.
            var eventContext = e.GetContext() as OrderDetails;

            if (eventContext == null)
            {
                result = null;
                return false;
            }
            
            // No argument is consulted, so every order with a valid context matches, and only its
            // id is copied into the result.
            result = new UTRCompleteAnyOrders()
            {
                OrderId = eventContext.Id
            };

            return true;
        }
    }
}
