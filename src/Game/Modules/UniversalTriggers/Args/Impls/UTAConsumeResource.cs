/*
 * Trigger argument holding a ResourceType that the constructor requires, unlike
 * UTACollectResources, which defaults to None.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAConsumeResource : UniversalTriggerArgs
    {
        public ResourceType ResourceType;

        public UTAConsumeResource(ResourceType resourceType) {
            ResourceType = resourceType;
        }

        public override string ToString() {
            return $"{{ ResourceType: {ResourceType} }}";
        }
    }
}
