/*
 * Trigger that matches GoodsCastleProduced events whose context is a GoodsEntity, and reports that
 * entity's integer property 201 as GoodsId.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.UseCastle)]
    public class UTUseCastle : UniversalTrigger<UTAUseCastle, UTRUseCastle>
    {
        public UTUseCastle(UTAUseCastle args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.GoodsCastleProduced
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRUseCastle result)
        {
            // The pattern match rejects a null or non-GoodsEntity context without throwing.
            if (!(e.GetContext() is GoodsEntity goodsEntity))
            {
                result = null;
                return false;
            }

            var goodsId = goodsEntity.GetIntProperty(201);
            // An args GoodsId of 0 accepts any produced goods; a nonzero value needs an exact
            // match, so 30 rejects goods with 31.
            if (GetTypedArgs().GoodsId != 0 && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }
            
            // The result reports the entity's own value, which equals the filter whenever a
            // nonzero filter is set.
            result = new UTRUseCastle
            {
                GoodsId = goodsId
            };
            return true;
        }
    }
}
