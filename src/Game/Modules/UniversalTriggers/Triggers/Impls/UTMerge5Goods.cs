/*
 * Fires when exactly five source goods are merged and reports the resulting goods id with the
 * number of produced entities; the result can be limited to one goods id. The event's source and
 * target entity ids are resolved through the app's entity manager. Targets sharing a goods id with
 * any source are dropped before the checks. The private helpers do the lookup, read property 201
 * as the goods id and perform the source comparison.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 合并五个物品
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.Merge5Goods)]
    public class UTMerge5Goods : UniversalTrigger<UTAMerge5Goods, UTRMerge5Goods>
    {
        public UTMerge5Goods(UTAMerge5Goods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.GoodsMerged;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRMerge5Goods result)
        {
            var eventContext = e.GetContext() as GoodsMergedEventContext;
            if (null == eventContext)
            {
                result = null;
                return false;
            }

            // 完成合并 目前是 1合5
            var fromGoodsEntities = eventContext.FromEntities.Select(GetGoodsEntityById).ToList();
            // Targets whose goods id equals any source's goods id are filtered out. For example,
            // if all sources have id 10 and the targets have ids 11 and 10, only the id-11 entity
            // remains.
            var toGoodsEntities = eventContext.ToEntities.Select(GetGoodsEntityById).Where(v => NotSourceGoods(v, fromGoodsEntities)).ToList();

            // Both lookups have already run by this point. The event is rejected unless the source
            // count is exactly 5 and at least one target with a new id remains.
            if (eventContext.FromEntities.Count != 5 || !toGoodsEntities.Any())
            {
                result = null;
                return false;
            }

            // The first remaining target decides the goods id filter, and a GoodsId of 0 in the
            // arguments accepts any.
            var goodsEntity = toGoodsEntities[0];
            if(GetTypedArgs().GoodsId != 0 && GetGoodsId(goodsEntity) != GetTypedArgs().GoodsId)
            {
                result = null;
                return false;
            }

            // Count is the number of remaining targets, which is 1 in the example above. GoodsId
            // is taken from the first of them.
            result = new UTRMerge5Goods()
            {
                GoodsId = GetGoodsId(goodsEntity),
                Count = toGoodsEntities.Count
            };

            return true;
        }
        
        /// <summary>
        /// Returns true when no source has the target's goods id, and an empty source sequence
        /// makes All return true.
        /// </summary>
        private static bool NotSourceGoods(GoodsEntity goodsEntity, IEnumerable<GoodsEntity> from)
        {
            return  from.All(v => GetGoodsId(v) != GetGoodsId(goodsEntity));
        }

        /// <summary>
        /// Resolves an entity id to a GoodsEntity through the HotfixApp singleton's entity manager.
        /// </summary>
        private static GoodsEntity GetGoodsEntityById(ulong eId)
        {
            return Singleton<Hotfix.Engine.HotfixApp>.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, eId);
        }

        private static int GetGoodsId(GoodsEntity goodsEntity)
        {
            return goodsEntity.GetIntProperty(201);
        }
    }
}
