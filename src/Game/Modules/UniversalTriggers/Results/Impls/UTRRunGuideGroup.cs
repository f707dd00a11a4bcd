/*
 * Trigger result carrying the id of the guide group that ran.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRRunGuideGroup : UniversalTriggerResult
    {
        public int RunGuideGroupId;

        public override string ToString() {
            return $"RunGuideGroupId: {RunGuideGroupId}";
        }
    }
}
