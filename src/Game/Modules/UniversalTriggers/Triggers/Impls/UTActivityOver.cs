/*
 * Fires when a configured activity has reached the Over state, checked whenever activities refresh
 * or a scene finishes loading. An ActivityRefresh event whose int context names a different
 * activity is ignored. Any other event, including a refresh whose context is not an int, goes on
 * to look up the configured id in the activity module's dictionary. The result carries the
 * activity id and its type.
 */
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.UniversalTriggers.Args.Impls;
using Hotfix.Game.Modules.UniversalTriggers.Handlers;
using Hotfix.Game.Modules.UniversalTriggers.Results.Impls;
using System.Collections.Generic;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.UniversalTriggers.Triggers.Impls
{
    [UniversalTriggerType(TriggerTypeDef.ActivityOver)]
    public class UTActivityOver : UniversalTrigger<UTAActivityOver, UTRActivityOver>
    {
        /// <summary>
        /// Resolved once in the constructor; the activity dictionary is read through it on every
        /// event, so the check always sees current state.
        /// </summary>
        private readonly ActivityModule _actModule;

        public UTActivityOver(UTAActivityOver args, UniversalTriggerHandler handler) : base(args, handler)
        {
            _actModule = GetModule<ActivityModule>();
        }

        public override IEnumerable<EventIdDef> GetInterestEvents() => new[]
        {
            EventIdDef.ActivityRefresh,
            EventIdDef.AfterEnterScene,
        };

        protected override bool OnHandleEvent(IEvent e, out UTRActivityOver result)
        {
            // This only narrows refresh events: an AfterEnterScene event skips straight to the
            // state check for the configured activity.
            if (e.GetContext() is int id && (EventIdDef)e.GetEventID() == EventIdDef.ActivityRefresh)
            {
                if (GetTypedArgs().ActId != id)
                {
                    result = null;
                    return false;
                }
            }

            // An id missing from the dictionary, or present in any state other than Over, yields
            // no result; with ActId 5 still not over, a refresh of activity 5 returns false.
            if (_actModule.ActDic.TryGetValue(GetTypedArgs().ActId, out var actObj)
                && actObj.State == ActivityStateType.Over)
            {
                result = new UTRActivityOver
                {
                    ActId = GetTypedArgs().ActId,
                    ActType = actObj.ActType,
                };
                return true;
            }

            result = null;
            return false;
        }
    }
}
