/*
 * Immutable pair of a goods id and its quantity, both fixed at construction.
 */
namespace Hotfix.Game.Modules.Order
{
    public class OrderMaterial
    {
        public readonly int GoodsId;
        public readonly int GoodsNumber;
        public OrderMaterial(int goodsId, int goodsNumber)
        {
            GoodsId = goodsId;
            GoodsNumber = goodsNumber;
        }
    }
}
