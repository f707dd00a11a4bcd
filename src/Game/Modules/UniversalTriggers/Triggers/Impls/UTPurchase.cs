/*
 * Fires for every purchase event whose context is a PayModule.OrderContext, without filtering on
 * arguments. It copies the order's pay, gift, order, transaction and product identifiers into the
 * result.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Pay;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 商城内购礼包
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.Purchase)]
    public class UTPurchase : UniversalTrigger<UniversalTriggerArgs, UTRPurchase>
    {
        public UTPurchase(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.Purchase;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRPurchase result)
        {
            // This is a safe cast, so null or another type gives no match instead of throwing.
            var context = e.GetContext() as PayModule.OrderContext;
            
            if (context == null)
            {
                result = null;
                return false;
            }

            // Two fields are renamed on the way: OrderId becomes OrderNumber and TransactionID
            // becomes SdkOrderNumber. The other three keep their names.
            result = new UTRPurchase()
            {
                PayId = context.PayId,
                GiftId = context.GiftId,
                OrderNumber = context.OrderId,
                SdkOrderNumber = context.TransactionID,
                ProductId = context.ProductId
            };
            return true;
        }
    }
}
