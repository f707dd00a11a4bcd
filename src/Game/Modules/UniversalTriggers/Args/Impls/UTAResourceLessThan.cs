/*
 * Trigger argument pairing a ResourceType with an int threshold. The constructor requires both,
 * and ToString prints both.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAResourceLessThan : UniversalTriggerArgs
    {
        public ResourceType ResourceType;
        public int Threshold;

        public UTAResourceLessThan(ResourceType resourceType, int threshold) {
            ResourceType = resourceType;
            Threshold = threshold;
        }

        public override string ToString() {
            return $"{{ ResourceType: {ResourceType}, Threshold: {Threshold} }}";
        }
    }
}
