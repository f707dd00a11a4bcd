/*
 * Trigger argument holding a goods id for a completed build, defaulting to 0 when none is given.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTACompleteBuildGoods : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTACompleteBuildGoods(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
