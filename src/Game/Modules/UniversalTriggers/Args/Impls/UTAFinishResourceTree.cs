/*
 * Trigger argument holding a goods id for a finished resource tree, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAFinishResourceTree : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAFinishResourceTree(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
