/*
 * Reports every activity level-up event as a match, turning the event's activity id and level into
 * a result without checking the trigger's arguments.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    /// <summary>
    /// (通用)活动升级
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.ActivityLevelUp)]
    public class UTActivityLevelUp : UniversalTrigger<UniversalTriggerArgs, UTRActivityLevelUp>
    {
        public UTActivityLevelUp(UniversalTriggerArgs args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        /// <summary>
        /// Subscribes to the single ActivityLevelUp event.
        /// </summary>
        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.ActivityLevelUp;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRActivityLevelUp result)
        {
            // This is an unboxing cast, so the context must be a boxed (int, int) tuple holding
            // the activity id and then the level; any other payload, including null, throws.
            var (id, level) = ((int, int)) e.GetContext();
            
            result = new UTRActivityLevelUp()
            {
                ActId = id,
                Level = level,
            };
            // No argument check is made, so each event of this kind succeeds.
            return true;
        }
    }
}
