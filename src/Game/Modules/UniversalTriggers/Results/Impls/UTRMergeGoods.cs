/*
 * Trigger result carrying a goods id and a count from a merge. ToString prints both.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRMergeGoods : UniversalTriggerResult
    {
        public int GoodsId;
        public int Count;

        public override string ToString() {
            return $"GoodsId: {GoodsId}, Count: {Count}";
        }
    }
}
