/*
 * Trigger that matches SceneLevelChange events, whose context is a boxed (int, int, int) tuple,
 * and reports the second and third values as Level and OldLevel.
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
    [UniversalTriggerType(TriggerTypeDef.SceneLevelUp)]
    public class UTSceneLevelUp : UniversalTrigger<UTASceneLevelUp, UTRSceneLevelUp>
    {
        public UTSceneLevelUp(UTASceneLevelUp args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.SceneLevelChange
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTRSceneLevelUp result)
        {
            var (preId, curId, preLevel) = ((int, int, int)) e.GetContext();
            // A SceneId of 0 skips this check; otherwise it must equal preId, the tuple's first
            // value.
            if (GetTypedArgs().SceneId != 0 && GetTypedArgs().SceneId != preId)
            {
                result = null;
                return false;
            }

            // Likewise, a Level of 0 skips this check, and any other value is compared with curId,
            // the tuple's second value.
            if (GetTypedArgs().Level != 0 && GetTypedArgs().Level != curId)
            {
                result = null;
                return false;
            }

            result = new UTRSceneLevelUp
            {
                Level = curId,
                OldLevel = preLevel
            };
            return true;
        }
    }
}
