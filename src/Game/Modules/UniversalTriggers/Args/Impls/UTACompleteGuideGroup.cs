/*
 * Trigger argument holding a guide group id that defaults to 0. ToString prints it in braces as
 * CompleteGuideGroupId.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTACompleteGuideGroup : UniversalTriggerArgs
    {
        public int CompleteGuideGroupId;

        public UTACompleteGuideGroup(int completeGuideGroupId = 0) {
            CompleteGuideGroupId = completeGuideGroupId;
        }

        public override string ToString() {
            return $"{{ CompleteGuideGroupId: {CompleteGuideGroupId}}}";
        }
    }
}
