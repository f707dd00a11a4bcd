/*
 * Trigger that matches GoodsMerged events and reports the goods produced by the merge. It resolves
 * the event's source and target entity ids through the entity manager and keeps only the targets
 * whose goods id differs from every source's. If its args give a goods id, the first kept target
 * must also match that id.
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
using vFrame.Core.Events;
using System.Collections.Generic;
using System.Linq;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.MergeGoods)]
    public class UTMergeGoods : UniversalTrigger<UTAMergeGoods, UTRMergeGoods>
    {
        public UTMergeGoods(UTAMergeGoods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.GoodsMerged
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRMergeGoods result)
        {
            var context = e.GetContext() as GoodsMergedEventContext;
            if (context == null)
            {
                result = null;
                return false;
            }

            var fromEntity = context.FromEntities.Select(GetGoodsEntityById).ToList();
            // Filtering by goods id drops targets of the same kind as any source; for example,
            // sources [100, 100] and targets [101, 100] leave only [101].
            var mergedGoods = context.ToEntities.Select(GetGoodsEntityById)
                .Where(v => NotSourceGoods(v, fromEntity)).ToList();

            // If no target is a new kind of goods, the event is rejected.
            if (!mergedGoods.Any())
            {
                result = null;
                return false;
            }

            var mergedGoodsEntity = mergedGoods[0];

            if (GetTypedArgs().GoodsId != 0)
            {
                //指定了合成物品时，需要将合成的物品与指定的物品比对，若合成物品与指定物品不符合就不接受
                if (GetGoodsId(mergedGoodsEntity) != GetTypedArgs().GoodsId)
                {
                    result = null;
                    return false;
                }
            }

            // GoodsId comes from the first kept target and Count is the number of targets kept, so
            // targets [101, 101] give GoodsId 101 and Count 2.
            result = new UTRMergeGoods
            {
                GoodsId = GetGoodsId(mergedGoodsEntity),
                Count = mergedGoods.Count
            };
            return true;
        }

        private static bool NotSourceGoods(GoodsEntity goodsEntity, IEnumerable<GoodsEntity> from)
        {
            return from.All(v => GetGoodsId(v) != GetGoodsId(goodsEntity));
        }

        private static GoodsEntity GetGoodsEntityById(ulong eId)
        {
            return Singleton<HotfixApp>.Instance().GetEntityManager()
                .GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, eId);
        }

        private static int GetGoodsId(GoodsEntity goodsEntity)
        {
            // Reads integer property 201, the value that every goods comparison here uses.
            return goodsEntity.GetIntProperty(201);
        }
    }
}
