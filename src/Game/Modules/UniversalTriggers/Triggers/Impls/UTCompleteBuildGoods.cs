/*
 * Fires when building goods completes, using a GoodsBuildCompleteEventContext that carries the
 * previous goods id and the new entity's id. The new entity is fetched as a GoodsEntity from the
 * app's entity manager, and the event is ignored if the lookup returns null. A GoodsId argument of
 * default matches any built goods; otherwise the new entity's Id property must equal it. The
 * result pairs the previous id with the new one.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.CompleteBuildGoods)]
    public class UTCompleteBuildGoods : UniversalTrigger<UTACompleteBuildGoods, UTRCompleteBuildGoods>
    {
        public UTCompleteBuildGoods(UTACompleteBuildGoods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.GoodsBuildCompleted,
        };

        protected override bool OnHandleEvent(IEvent e, out UTRCompleteBuildGoods result)
        {
            if (e.GetContext() is not GoodsBuildCompleteEventContext ctx)
            {
                result = null;
                return false;
            }

            // The lookup is by the new entity's id, and a null return is treated as no match
            // rather than as an error.
            var entity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, ctx.NewGoodsEntityId);
            if (entity == null)
            {
                result = null;
                return false;
            }
            var goodsId = entity.GetIntProperty((int)GoodsEntity.PropIndex.Id);
            // Example: GoodsId 0 fires for every completion, while GoodsId 2002 fires only when
            // the new goods' Id is 2002, whatever PrevGoodsId was.
            if (GetTypedArgs().GoodsId != default && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }

            // FromGoodsId is taken from the context as is, so no entity lookup is made for the
            // previous goods.
            result = new UTRCompleteBuildGoods
            {
                FromGoodsId = ctx.PrevGoodsId,
                ToGoodsId = goodsId,
            };
            return true;
        }
    }
}
