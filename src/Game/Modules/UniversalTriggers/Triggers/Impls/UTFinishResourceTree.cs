/*
 * Fires when a resource tree's felling event reports full completion and reports that tree's goods
 * id. The arguments can limit it to one goods id, and the filtering is the same as in the per-step
 * felling trigger.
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
    /// 完成采集资源树
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.FinishResourceTree)]
    public class UTFinishResourceTree : UniversalTrigger<UTAFinishResourceTree, UTRFinishResourceTree>
    {
        public UTFinishResourceTree(UTAFinishResourceTree args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Listens to GoodsFellingAllCompleted rather than GoodsFellingOnceCompleted, which is
            // the only difference from UTFellingResourceTree's logic.
            yield return EventIdDef.GoodsFellingAllCompleted;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRFinishResourceTree result)
        {
            // A null or non-GoodsEntity context gives no match.
            var context = e.GetContext() as GoodsEntity;
            if(context == null)
            {
                result = null;
                return false;
            }
            
            var goodsId = context.GetIntProperty(201);
            // With GoodsId 0 every tree matches. With GoodsId 3005, an entity whose property 201
            // is 3004 is rejected.
            if(GetTypedArgs().GoodsId != 0 && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }

            result = new UTRFinishResourceTree()
            {
                GoodsId = goodsId,
            };
            return true;
        }
    }
}
