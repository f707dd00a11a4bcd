/*
 * Trigger argument holding a ResourceType, which the constructor requires. ToString prints the
 * enum name in braces.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAAddResource : UniversalTriggerArgs
    {
        public ResourceType ResourceType;

        public UTAAddResource(ResourceType resourceType) {
            ResourceType = resourceType;
        }

        public override string ToString() {
            return $"{{ ResourceType: {ResourceType} }}";
        }
    }
}
