/*
 * Trigger argument holding a goods id for a felled resource tree, defaulting to 0 when omitted.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAFellingResourceTree : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAFellingResourceTree(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
