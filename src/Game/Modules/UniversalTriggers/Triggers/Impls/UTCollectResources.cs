/*
 * Fires when resources are collected from a goods entity. It judges only the first resource entry
 * of the event and filters it by the argument's resource type. It then looks up the source entity
 * through the app's entity manager and reports the entity's goods id together with the resource
 * type and count.
 */
using System;
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Common.EventContexts;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 采集资源触发器
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.CollectResources)]
    public class UTCollectResources : UniversalTrigger<UTACollectResources, UTRCollectResources>
    {
        public UTCollectResources(UTACollectResources args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.GoodsResourcesCollected;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRCollectResources result)
        {
            // This is a safe cast, so contexts of any other type are rejected rather than thrown
            // on.
            var context = e.GetContext() as GoodsResourcesCollectedEventContext;
            if (null == context)
            {
                result = null;
                return false;
            }

            // 默认只取第一条来判断
            if (context.ResourcesContext == null || context.ResourcesContext.Count <= 0)
            {
                result = null;
                return false;
            }

            // Only entry 0 is used, so an event carrying type A then type B is judged and reported
            // as type A alone. A null or empty list was rejected above.
            var resourcesContext = context.ResourcesContext[0];

            // A ResourceType of 0 in the arguments accepts any resource type.
            if (GetTypedArgs().ResourceType != 0 && GetTypedArgs().ResourceType != resourcesContext.ResourceType)
            {
                result = null;
                return false;
            }

            // 获取物品Id
            var goodsEntity = Singleton<Hotfix.Engine.HotfixApp>.Instance().GetEntityManager().GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, context.GoodsEntityId);
            // If the entity manager gives back no goods entity for GoodsEntityId, the event is
            // rejected. The resource-type filter has already run, so non-matching events never
            // reach the lookup.
            if(goodsEntity == null)
            {
                result = null;
                return false;
            }

            // Property 201 is read as the goods id, and Count comes from the same first entry as
            // the type.
            var goodsId = goodsEntity.GetIntProperty(201);
            
            result = new UTRCollectResources
            {
                GoodsId = goodsId,
                ResourceType = resourcesContext.ResourceType,
                Count = resourcesContext.ResourcesCount
            };

            return true;
        }
    }
}
