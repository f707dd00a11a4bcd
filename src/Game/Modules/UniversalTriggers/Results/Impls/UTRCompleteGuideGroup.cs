/*
 * Trigger result carrying the id of a completed guide group.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRCompleteGuideGroup : UniversalTriggerResult
    {
        public int CompleteGuideGroupId;

        public override string ToString() {
            return $"CompleteGuideGroupId: {CompleteGuideGroupId}";
        }
    }
}
