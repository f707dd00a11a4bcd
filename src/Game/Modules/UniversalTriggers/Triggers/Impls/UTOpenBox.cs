/*
 * Trigger that matches GoodsBoxOpened events whose context is a GoodsEntity, and reports the box's
 * integer property 201 as GoodsId.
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
    [UniversalTriggerType(TriggerTypeDef.OpenBox)]
    public class UTOpenBox : UniversalTrigger<UTAOpenBox, UTROpenBox>
    {
        public UTOpenBox(UTAOpenBox args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.GoodsBoxOpened
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTROpenBox result)
        {
            // A context of any other type is rejected with a null result.
            var boxEntity = e.GetContext() as GoodsEntity;
            if (boxEntity == null)
            {
                result = null;
                return false;
            }
            
            var boxId = boxEntity.GetIntProperty(201);
            // An args GoodsId of 0 accepts any box; otherwise the box's property 201 must equal
            // it, so GoodsId 12 rejects a box with 13.
            if (GetTypedArgs().GoodsId != 0 && GetTypedArgs().GoodsId != boxId)
            {
                result = null;
                return false;
            }
            
            // The result carries the opened box's own value, which equals the args GoodsId
            // whenever that filter is nonzero.
            result = new UTROpenBox
            {
                GoodsId = boxId
            };
            return true;
        }
    }
}
