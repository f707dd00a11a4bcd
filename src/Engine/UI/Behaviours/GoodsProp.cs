using Hotfix.Common.Constant;

namespace Hotfix.Engine.UI.Behaviours
{
    /// <summary>
    /// Goods property keys as the castle dialogs read them, cast to int: the same keys as
    /// GoodsProperty's. A castle's production countdown starts at BaseAddCountDownProduceStamp
    /// and lasts BaseAddCountDownProduce seconds.
    /// </summary>
    public enum GoodsProp
    {
        GoodsId = GoodsProperty.ID,
        CastleLevel = GoodsProperty.CASTLE_LEVEL,
        CastleLevelScore = GoodsProperty.CASTLE_EXP,
        BaseAddCountDownProduceStamp = GoodsProperty.CASTLE_RECV_TIME,
        BaseAddCountDownProduce = GoodsProperty.CASTLE_PRODUCT_INTERVAL,
    }
}
