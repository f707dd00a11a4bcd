/*
 * Trigger argument holding a guide group id that the constructor requires. ToString prints it in
 * braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTARunGuide : UniversalTriggerArgs
    {
        public int GuideGroupId;

        public UTARunGuide(int guideGroupId) {
            GuideGroupId = guideGroupId;
        }

        public override string ToString() {
            return $"{{ GuideGroupId: {GuideGroupId}}}";
        }
    }
}
