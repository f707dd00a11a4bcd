/*
 * Trigger result carrying the id of harvested goods.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRHarvestGoods : UniversalTriggerResult
    {
        public int GoodsId;

        public override string ToString() {
            return $"GoodsId: {GoodsId}";
        }
    }
}
