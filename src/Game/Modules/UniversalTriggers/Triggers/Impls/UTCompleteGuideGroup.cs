/*
 * Fires when a guide group is completed, reading the group id from the event context. A
 * CompleteGuideGroupId of 0 accepts any group; otherwise only the matching group fires. The result
 * records the completed group id.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.CompleteGuideGroup)]
    public class UTCompleteGuideGroup : UniversalTrigger<UTACompleteGuideGroup, UTRCompleteGuideGroup>
    {
        public UTCompleteGuideGroup(UTACompleteGuideGroup args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.CompleteGuideGroup
        };

        protected override bool OnHandleEvent(IEvent e, out UTRCompleteGuideGroup result)
        {
            var context = e.GetContext();
            // A null context is rejected before the unboxing below, which would throw on null; any
            // non-null context must be a boxed int.
            if (context == null)
            {
                result = null;
                return false;
            }

            var groupId = (int)context;
            // Example: with CompleteGuideGroupId 4, completing group 4 fires and completing group
            // 7 returns false.
            if (GetTypedArgs().CompleteGuideGroupId != 0 && GetTypedArgs().CompleteGuideGroupId != groupId)
            {
                result = null;
                return false;
            }

            result = new UTRCompleteGuideGroup
            {
                CompleteGuideGroupId = groupId,
            };
            return true;
        }
    }
}
