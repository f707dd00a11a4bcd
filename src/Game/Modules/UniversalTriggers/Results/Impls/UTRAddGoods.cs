/*
 * Trigger result carrying the id of added goods, printed as "GoodsId: n".
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Results.Impls
{
    public class UTRAddGoods : UniversalTriggerResult
    {
        public int GoodsId;

        public override string ToString() {
            return $"GoodsId: {GoodsId}";
        }
    }
}
