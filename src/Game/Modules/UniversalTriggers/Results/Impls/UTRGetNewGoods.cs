/*
 * Trigger result carrying the id of newly obtained goods.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRGetNewGoods : UniversalTriggerResult
    {
        public int GoodsId;

        public override string ToString() {
            return $"GoodsId: {GoodsId}";
        }
    }
}
