/*
 * Plain mutable holder that carries a level, a goods id and two goods counts together; the
 * constructor only copies its arguments into the fields.
 */
namespace Hotfix.Game.Modules.Utils
{
    public class CastleAddGoodsContext
    {
        public int GoodsId;
        public int GoodsCount;
        public int AddGoodsCount;
        public int Level;

        public CastleAddGoodsContext(int level, int goodsId, int goodsCount, int addGoodsCount)
        {
            Level = level;
            GoodsId = goodsId;
            GoodsCount = goodsCount;
            AddGoodsCount = addGoodsCount;
        }
    }
}
