/*
 * Trigger argument holding a goods id for a merge, defaulting to 0 when no id is passed.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAMergeGoods : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAMergeGoods(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
