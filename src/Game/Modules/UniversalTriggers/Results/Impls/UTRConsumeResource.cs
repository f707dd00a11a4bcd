/*
 * Trigger result carrying a ResourceType and the consumed amount as DeltaValue. ToString prints
 * both fields.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRConsumeResource : UniversalTriggerResult
    {
        public ResourceType ResourceType;
        public int DeltaValue;

        public override string ToString() {
            return $"ResourceType: {ResourceType}, DeltaValue: {DeltaValue}";
        }
    }
}
