/*
 * Fires each time one felling step on a resource tree completes and reports the goods id of the
 * tree entity. The arguments can restrict it to one goods id.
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
    /// 采集资源树
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.FellingResourceTree)]
    public class UTFellingResourceTree : UniversalTrigger<UTAFellingResourceTree, UTRFellingResourceTree>
    {
        public UTFellingResourceTree(UTAFellingResourceTree args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }
        
        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // This trigger uses the once-completed event, while UTFinishResourceTree runs the same
            // logic on GoodsFellingAllCompleted.
            yield return EventIdDef.GoodsFellingOnceCompleted;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRFellingResourceTree result)
        {
            // The context must be the tree's GoodsEntity; null or another type rejects the event.
            var context = e.GetContext() as GoodsEntity;
            if(context == null)
            {
                result = null;
                return false;
            }
            
            // Property 201 of the entity is taken as its goods id.
            var goodsId = context.GetIntProperty(201);
            // A GoodsId argument of 0 matches any tree, and any other value matches only that
            // goods id.
            if(GetTypedArgs().GoodsId != 0 && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }

            result = new UTRFellingResourceTree()
            {
                GoodsId = goodsId,
            };
            return true;
        }
    }
}
