/*
 * Fires when a guide group is asked to run and reports the group id. The arguments can limit it to
 * one group id.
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
    /// 触发引导组
    /// </summary>
    [UniversalTriggerType(TriggerTypeDef.RunGuideGroup)]
    public class UTRunGuideGroup : UniversalTrigger<UTARunGuide, UTRRunGuideGroup>
    {
        public UTRunGuideGroup(UTARunGuide args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            yield return EventIdDef.RunGuideGroup;
        }

        protected override bool OnHandleEvent(IEvent e, out UTRRunGuideGroup result)
        {
            var context = e.GetContext();
            // A null context is rejected first, since unboxing null below would throw.
            if (context == null)
            {
                result = null;
                return false;
            }

            // The context must be a boxed int; other boxed types throw InvalidCastException.
            var groupId = (int) context;
            // A GuideGroupId of 0 accepts any group; for example, an argument of 5 rejects an
            // event for group 6.
            if (GetTypedArgs().GuideGroupId != 0
                && GetTypedArgs().GuideGroupId != groupId)
            {
                result = null;
                return false;
            }

            result = new UTRRunGuideGroup()
            {
                RunGuideGroupId = groupId
            };
            return true;
        }
    }
}
