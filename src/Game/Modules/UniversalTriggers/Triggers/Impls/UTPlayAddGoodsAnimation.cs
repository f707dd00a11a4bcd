/*
 * Fires when an add-goods animation is requested for an entity and passes that entity id on in the
 * result. The arguments can limit it to one entity id.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// 播放增加物品动画
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.PlayAddGoodsAnimation)]
    public class UTPlayAddGoodsAnimation : UniversalTrigger<UTAPlayAddGoodsAnimation, UTRPlayAddGoodsAnimation>
    {
        public UTPlayAddGoodsAnimation(UTAPlayAddGoodsAnimation args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.PlayAddGoodsAnimation;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRPlayAddGoodsAnimation result)
        {
            var context = e.GetContext();
            // A null context is rejected before the unboxing below, which would otherwise throw.
            if (context == null)
            {
                result = null;
                return false;
            }

            // The context must be a boxed ulong; another boxed type, even int, throws
            // InvalidCastException.
            var entityId = (ulong) context;
            // An EntityId of 0 in the arguments accepts any entity; any other value must equal the
            // event's id exactly.
            if(GetTypedArgs().EntityId != 0
               && GetTypedArgs().EntityId != entityId)
            {
                result = null;
                return false;
            }
            
            result = new UTRPlayAddGoodsAnimation()
            {
                EntityId = entityId
            };
            return true;
        }
    }
}
