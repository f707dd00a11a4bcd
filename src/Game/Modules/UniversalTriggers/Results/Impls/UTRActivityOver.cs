/*
 * Trigger result carrying the id and ActivityType of an activity that ended. ToString prints both.
 */
using Hotfix.Game.Modules.Activity;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRActivityOver : UniversalTriggerResult
    {
        public int ActId;
        public ActivityType ActType;

        public override string ToString() {
            return $"ActId is {ActId}, ActType is {ActType}";
        }
    }
}
