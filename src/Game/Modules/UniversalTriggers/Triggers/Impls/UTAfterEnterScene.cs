/*
 * Fires after a scene is entered, reading the scene id from the event's int context. A SceneId
 * argument of 0 matches every scene; any other value must equal the entered scene's id, which is
 * echoed in the result.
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
    [UniversalTriggerType(TriggerTypeDef.AfterEnterScene)]
    public class UTAfterEnterScene : UniversalTrigger<UTAAfterEnterScene, UTRAfterEnterScene>
    {
        public UTAfterEnterScene(UTAAfterEnterScene args, UniversalTriggerHandler handler) : base(args, handler)
        {
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.AfterEnterScene
        };

        protected override bool OnHandleEvent(IEvent e, out UTRAfterEnterScene result)
        {
            // The context must be a boxed int; unboxing another type throws.
            var id = (int)e.GetContext();
            // Example: with SceneId 3, entering scene 2 returns false and entering scene 3 fires
            // with SceneId 3.
            if (GetTypedArgs().SceneId != 0 && GetTypedArgs().SceneId != id)
            {
                result = null;
                return false;
            }

            result = new UTRAfterEnterScene
            {
                SceneId = id,
            };
            return true;
        }
    }
}
