/*
 * Trigger argument holding a harvested goods id that defaults to 0. ToString prints it in braces.
 */
namespace Hotfix.Game.Modules.UniversalTriggers.Args.Impls
{
    public class UTAHarvestGoods : UniversalTriggerArgs
    {
        public int GoodsId;

        public UTAHarvestGoods(int goodsId = 0) {
            GoodsId = goodsId;
        }

        public override string ToString() {
            return $"{{ GoodsId: {GoodsId} }}";
        }
    }
}
