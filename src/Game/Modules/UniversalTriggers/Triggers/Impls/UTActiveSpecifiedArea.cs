/*
 * Trigger that matches an AreaActivated event only for the one area named by its args, and yields
 * that area's Id.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.ActiveSpecifiedArea)]
    public class UTActiveSpecifiedArea : UniversalTrigger<UTAActiveSpecifiedArea, UTRActiveSpecifiedArea>
    {
        public UTActiveSpecifiedArea(UTAActiveSpecifiedArea args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.AreaActivated
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRActiveSpecifiedArea result)
        {
            // A context that isn't an Area is rejected with a null result.
            var area = e.GetContext() as Area;
            if (area == null)
            {
                result = null;
                return false;
            }

            // Exact match only: unlike the triggers that treat 0 as any, an args AreaId of 0
            // matches only an area whose Id is 0.
            if (area.Id != GetTypedArgs().AreaId)
            {
                result = null;
                return false;
            }
            
            // With AreaId 4, activating area 4 returns true with AreaId 4, while area 5 returns
            // false.
            result = new UTRActiveSpecifiedArea
            {
                AreaId = area.Id
            };
            return true;
        }
    }
}
