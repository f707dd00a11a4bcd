/*
 * Trigger argument holding a goods id for the five-item merge, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAMerge5Goods : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAMerge5Goods(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
