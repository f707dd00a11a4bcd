/*
 * Fires when scene fog is removed, treating the int context as the id of the activated area. It
 * takes the plain args type, so there is no filter: every such event with an int context fires,
 * and all others are ignored. The result carries the area id.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.MoveAndActiveArea)]
    public class UTMoveAndActiveArea : UniversalTrigger<UniversalTriggerArgs, UTRMoveAndActiveArea>
    {
        public UTMoveAndActiveArea(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.SceneRemoveFog,
        };

        protected override bool OnHandleEvent(IEvent e, out UTRMoveAndActiveArea result)
        {
            // Unlike the unactivated-area trigger, the context here is a bare int and not an Area
            // object.
            if (e.GetContext() is not int areaId)
            {
                result = null;
                return false;
            }

            result = new UTRMoveAndActiveArea
            {
                AreaId = areaId,
            };
            return true;
        }
    }
}
