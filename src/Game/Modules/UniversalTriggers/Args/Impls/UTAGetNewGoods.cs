/*
 * Trigger argument holding a goods id for newly obtained goods, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAGetNewGoods : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAGetNewGoods(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
