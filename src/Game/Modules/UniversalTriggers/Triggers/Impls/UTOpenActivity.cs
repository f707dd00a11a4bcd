/*
 * Trigger that matches ActivityRefresh events for an activity that ActivityModule holds and
 * reports as Open. Its args can optionally narrow the match by activity id or by activity type.
 */
using System.Collections.Generic;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.OpenActivity)]
    public class UTOpenActivity : UniversalTrigger<UTAOpenActivity, UTROpenActivity>
    {
        private readonly ActivityModule _actModule;

        public UTOpenActivity(UTAOpenActivity args, UniversalTriggerHandler handler) : base(args, handler)
        {
            _actModule = GetModule<ActivityModule>();
        }

        public override IEnumerable<EventIdDef> GetInterestEvents()
        {
            return new[]
            {
                EventIdDef.ActivityRefresh
            };
        }

        protected override bool OnHandleEvent(IEvent e, out UTROpenActivity result)
        {
            // The context is unboxed to int, so a context of any other type throws.
            var actId = (int) e.GetContext();

            if (!_actModule.ActDic.TryGetValue(actId, out var actObj) ||
                actObj.State != ActivityStateType.Open)
            {
                result = null;
                return false;
            }

            var typedArgs = GetTypedArgs();

            // An ActId of -1 accepts any open activity and leaves ActType unset in the result.
            if (typedArgs.ActId == -1)
            {
                result = new UTROpenActivity
                {
                    ActId = actId
                };
                return true;
            }

            if (typedArgs.IsActId && typedArgs.ActId != actId)
            {
                result = null;
                return false;
            }

            // When the args name neither an id nor an ignored type, the activity's type must equal
            // ActType and IsErrorActType must be false; with IsActId set, the id check above is
            // the only filter.
            if (!typedArgs.IsActId && !typedArgs.IsIgnoreActType)
            {
                if (typedArgs.IsErrorActType || actObj.ActType != typedArgs.ActType)
                {
                    result = null;
                    return false;
                }
            }

            // ActType is copied from the args, not from the activity.
            result = new UTROpenActivity
            {
                ActId = actId,
                ActType = typedArgs.ActType
            };
            return true;
        }
    }
}
