/*
 * Trigger that matches an AreaUnlocked event only for the single area named by its args, and
 * yields that area's Id.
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
    [UniversalTriggerType(TriggerTypeDef.UnlockSpecifiedArea)]
    public class UTUnlockSpecifiedArea : UniversalTrigger<UTAUnlockSpecifiedArea, UTRUnlockSpecifiedArea>
    {
        public UTUnlockSpecifiedArea(UTAUnlockSpecifiedArea args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.AreaUnlocked
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRUnlockSpecifiedArea result)
        {
            // A context that isn't an Area is rejected with a null result.
            var area = e.GetContext() as Area;
            if (area == null)
            {
                result = null;
                return false;
            }

            // There is no 0 wildcard here: the args AreaId must equal the area's Id, so AreaId 4
            // ignores an unlock of area 5.
            if (area.Id != GetTypedArgs().AreaId)
            {
                result = null;
                return false;
            }
            
            // The reported AreaId always equals the args AreaId.
            result = new UTRUnlockSpecifiedArea
            {
                AreaId = area.Id
            };
            return true;
        }
    }
}
