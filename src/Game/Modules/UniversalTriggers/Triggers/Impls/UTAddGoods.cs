/*
 * Fires when a goods entity is added, looking the entity up through the app's entity manager by
 * the ulong id in the event context. Only GoodsEntity instances in the Normal appearance state
 * pass. A configured GoodId of default (0) accepts any goods; otherwise the entity's Id property
 * must match. The result reports that goods id.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.AddGoods)]
    public class UTAddGoods : UniversalTrigger<UTAAddGoods, UTRAddGoods>
    {
        public UTAddGoods(UTAAddGoods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.GoodsAdd
        };

        protected override bool OnHandleEvent(IEvent e, out UTRAddGoods result)
        {
            // The context must be a boxed ulong, since unboxing to any other type throws
            // InvalidCastException.
            var entityId = (ulong)e.GetContext();
            var entity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, entityId);
            // The id is read before the type check; a missing entity yields 0 and is rejected below.
            var goodsId = entity?.GetIntProperty((int)GoodsEntity.PropIndex.Id, 0) ?? 0;
            if (entity is not GoodsEntity goodsEntity || goodsEntity?.State != GoodsEntity.GoodsApperanceState.Normal)
            {
                result = null;
                return false;
            }

            // GoodId 0 acts as a wildcard: with GoodId 0 every normal goods fires, while with
            // GoodId 1001 only goods whose Id property is 1001 do.
            if (GetTypedArgs().GoodId != default
                && GetTypedArgs().GoodId != goodsId)
            {
                result = null;
                return false;
            }

            result = new UTRAddGoods
            {
                GoodsId = goodsId,
            };
            return true;
        }
    }
}
