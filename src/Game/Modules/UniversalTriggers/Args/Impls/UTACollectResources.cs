/*
 * Trigger argument holding a ResourceType. Without an argument it is ResourceType.None, and
 * ToString prints the enum name in braces.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTACollectResources : UniversalTriggerArgs
    {
        public ResourceType ResourceType;

        public UTACollectResources(ResourceType resourceType = ResourceType.None) {
            ResourceType = resourceType;
        }

        public override string ToString() {
            return $"{{ ResourceType: {ResourceType} }}";
        }
    }
}
