/*
 * Fires whenever an unactivated area is clicked, with no filtering, since it takes the plain args
 * type. Any Area carried in the event context produces a result holding that area's id. A context
 * that is not an Area, including null, is ignored.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.ClickUnactivatedArea)]
    public class UTClickUnactivatedArea : UniversalTrigger<UniversalTriggerArgs, UTRClickUnactivatedArea>
    {
        public UTClickUnactivatedArea(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.ClickUnactivatedArea
        };

        protected override bool OnHandleEvent(IEvent e, out UTRClickUnactivatedArea result)
        {
            if (e.GetContext() is not Area area)
            {
                result = null;
                return false;
            }

            // Only the id is copied into the result, so the result keeps no reference to the Area
            // object.
            result = new UTRClickUnactivatedArea
            {
                AreaId = area.Id,
            };
            return true;
        }
    }
}
