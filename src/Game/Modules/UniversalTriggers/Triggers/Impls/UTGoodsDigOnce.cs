/*
 * Fires each time a single dig on goods completes, with the GoodsEntity itself as the event
 * context. A GoodsId argument of default matches any goods; otherwise the entity's Id property
 * must equal it. Unlike the add-goods trigger, it makes no appearance-state check.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.GoodsDigOnce)]
    public class UTGoodsDigOnce : UniversalTrigger<UTAGoodsDigOnce, UTRGoodsDigOnce>
    {
        public UTGoodsDigOnce(UTAGoodsDigOnce args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.GoodsDigOnceCompleted,
        };

        protected override bool OnHandleEvent(IEvent e, out UTRGoodsDigOnce result)
        {
            // A context that is not a GoodsEntity, including null, is ignored.
            if (e.GetContext() is not GoodsEntity goods)
            {
                result = null;
                return false;
            }

            // This reads the int Id property, which is separate from the ulong entity id that
            // entity-manager lookups use elsewhere.
            var goodsId = goods.GetIntProperty((int)GoodsEntity.PropIndex.Id);
            if (GetTypedArgs().GoodsId != default
                && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }

            result = new UTRGoodsDigOnce
            {
                GoodsId = goodsId,
            };
            return true;
        }
    }
}
