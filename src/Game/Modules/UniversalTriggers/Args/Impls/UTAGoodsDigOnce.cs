/*
 * Trigger argument holding a goods id for one dig, defaulting to 0 when no id is given.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAGoodsDigOnce : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAGoodsDigOnce(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
