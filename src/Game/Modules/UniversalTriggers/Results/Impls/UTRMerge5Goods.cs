/*
 * Trigger result carrying a goods id and a count from a five-item merge.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRMerge5Goods : UniversalTriggerResult
    {
        public int GoodsId;
        public int Count;

        public override string ToString() {
            return $"GoodsId: {GoodsId}, Count: {Count}";
        }
    }
}
