/*
 * Trigger that matches every AreaActivated event whose context is an Area; it has no arguments to
 * filter by.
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
    [UniversalTriggerType(TriggerTypeDef.ActiveAnyArea)]
    public class UTActiveAnyArea : UniversalTrigger<UniversalTriggerArgs, UTRActiveAnyArea>
    {
        public UTActiveAnyArea(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.AreaActivated
            };
        }

        /// <summary>
        /// Returns false with a null result when the context isn't an Area; otherwise returns true
        /// with a result carrying that area's Id.
        /// </summary>
        protected override bool OnHandleEvent(IEvent e, out UTRActiveAnyArea result)
        {
            var area = e.GetContext() as Area;
            if (area == null)
            {
                result = null;
                return false;
            }

            // Any activated area matches; for example, activating area 3 yields AreaId 3.
            result = new UTRActiveAnyArea
            {
                AreaId = area.Id
            };
            return true;
        }
    }
}
