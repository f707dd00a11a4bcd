/*
 * Trigger result carrying an activity id and an ActivityType. ToString prints only the id.
 */
using Hotfix.Game.Modules.Activity;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTROpenActivity : UniversalTriggerResult
    {
        public int ActId;
        public ActivityType ActType;

        public override string ToString() {
            return $"ActID: {ActId}";
        }
    }
}
