/*
 * Trigger result carrying a ResourceType and its current amount. ToString prints both.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRResourceLessThan : UniversalTriggerResult
    {
        public ResourceType ResourceType;
        public int Current;

        public override string ToString() {
            return $"ResourceType: {ResourceType}, Current: {Current}";
        }
    }
}
