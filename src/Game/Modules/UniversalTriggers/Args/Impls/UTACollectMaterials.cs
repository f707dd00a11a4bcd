/*
 * Trigger argument holding a goods id for collected materials, defaulting to 0 when none is
 * passed.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTACollectMaterials : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTACollectMaterials(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
