/*
 * Fires when materials are collected from a goods entity and reports the id of the goods that
 * produced them. The trigger's arguments can limit it to one goods id.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;
using Hotfix.Game.Entities;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 收集材料
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.CollectMaterials)]
    public class UTCollectMaterials : UniversalTrigger<UTACollectMaterials, UTRCollectMaterials>
    {
        public UTCollectMaterials(UTACollectMaterials args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.GoodsMaterialsCollected;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRCollectMaterials result)
        {
            // The context is the goods entity itself; a null or non-entity context rejects the
            // event without throwing.
            var context = e.GetContext() as GoodsEntity;
            if(context == null)
            {
                result = null;
                return false;
            }
            
            // Integer property 201 of the entity is read as its goods id.
            var goodsId = context.GetIntProperty(201);
            // A GoodsId of 0 in the arguments accepts any goods; otherwise the ids must be equal.
            // For example, an argument of 1001 rejects an entity whose id is 1002.
            if(GetTypedArgs().GoodsId != 0 && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }

            result = new UTRCollectMaterials
            {
                GoodsId = goodsId
            };
            return true;
        }
    }
}
