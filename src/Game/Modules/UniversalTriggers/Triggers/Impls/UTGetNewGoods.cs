/*
 * Fires when the handbook unlocks a new goods item. The event carries an entity id, which is
 * resolved to a GoodsEntity through the app's entity manager. The entity's goods id is then
 * filtered against the arguments and reported.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 获得新物品
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.GetNewGoods)]
    public class UTGetNewGoods : UniversalTrigger<UTAGetNewGoods, UTRGetNewGoods>
    {
        public UTGetNewGoods(UTAGetNewGoods args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            // Listens only to HandBookUnlockNewGoods.
            yield return EventIdDef.HandBookUnlockNewGoods;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRGetNewGoods result)
        {
            // This is an unboxing cast, so the context must be a boxed ulong entity id. Null
            // throws, and so does another numeric type such as a boxed int.
            var id = (ulong) e.GetContext();
            var goodsEntity =
                Singleton<Hotfix.Engine.HotfixApp>.Instance().GetEntityManager()
                    .GetEntity<GoodsEntity>(EntityDef.EntityType.Goods, id);
            // When the entity manager gives back no goods entity for that id, the event is
            // rejected rather than failing.
            if (goodsEntity == null)
            {
                result = null;
                return false;
            }
            
            var goodsId = goodsEntity.GetIntProperty(201);

            // A GoodsId of 0 in the arguments accepts any goods id read from property 201.
            if (GetTypedArgs().GoodsId != 0
                && GetTypedArgs().GoodsId != goodsId)
            {
                result = null;
                return false;
            }
            
            result = new UTRGetNewGoods()
            {
                GoodsId = goodsId
            };
            return true;
        }
    }
}
