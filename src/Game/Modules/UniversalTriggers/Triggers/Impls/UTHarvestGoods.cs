/*
 * Fires when a goods entity is harvested and reports the harvested entity's goods id. The
 * trigger's arguments can limit it to one goods id.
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
    /// 收获物品
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.HarvestGoods)]
    public class UTHarvestGoods : UniversalTrigger<UTAHarvestGoods, UTRHarvestGoods>
    {
        public UTHarvestGoods(UTAHarvestGoods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Subscribes only to GoodsHarvest.
            yield return EventIdDef.GoodsHarvest;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRHarvestGoods result)
        {
            // The harvested GoodsEntity is the context; a null or other-typed context rejects the
            // event without throwing.
            var context = e.GetContext() as GoodsEntity;
            if(context == null)
            {
                result = null;
                return false;
            }
            
            // Property 201 is read as the goods id.
            var goodsId = context.GetIntProperty(201);
            
            // A GoodsId argument of 0 matches every harvest; otherwise only harvests of that goods
            // id match.
            if(GetTypedArgs().GoodsId != 0 && goodsId != GetTypedArgs().GoodsId)
            {
                result = null;
                return false;
            }

            result = new UTRHarvestGoods()
            {
                GoodsId = goodsId
            };
            return true;
        }
    }
}
