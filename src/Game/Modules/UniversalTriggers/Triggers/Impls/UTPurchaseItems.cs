/*
 * Trigger that matches ShopItemPurchaseSucceed events and reports the purchased gift id,
 * optionally limited to a single gift id.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.PurchaseItems)]
    public class UTPurchaseItems : UniversalTrigger<UTAPurchaseItems, UTRPurchaseItems>
    {
        public UTPurchaseItems(UTAPurchaseItems args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.ShopItemPurchaseSucceed
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRPurchaseItems result)
        {
            // The event context is unboxed to int, so a context of another type throws instead of
            // being rejected.
            var giftId = (int) e.GetContext();
            // A GiftId of 0 in the args accepts every purchase; any other value needs an exact
            // match.
            if (GetTypedArgs().GiftId != 0 && GetTypedArgs().GiftId != giftId)
            {
                result = null;
                return false;
            }
            
            result = new UTRPurchaseItems
            {
                GiftId = giftId
            };
            return true;
        }
    }
}
