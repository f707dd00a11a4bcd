/*
 * Trigger result carrying a goods id, a ResourceType and a count, all three printed by ToString.
 */
using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRCollectResources : UniversalTriggerResult
    {
        public int GoodsId;
        public ResourceType ResourceType;
        public int Count;
        
        public override string ToString() {
            return $"GoodsId: {GoodsId}, ResourceType: {ResourceType}, Count: {Count}";
        }
    }
}
