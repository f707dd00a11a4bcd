using Hotfix.Common.Constant;

namespace Hotfix.Game.Entities
{
    /// <summary>
    /// The goods property keys under the names the modules and views read them by: the same keys
    /// as GoodsProperty's, and the state names compared with State.
    /// </summary>
    public partial class GoodsEntity
    {
        public static class Property
        {
            public const int GoodsId = GoodsProperty.ID;
            public const int Type = GoodsProperty.GOODS_TYPE;
            public const int Exp = GoodsProperty.EXP;
            public const int Coin = GoodsProperty.MONEY;
            public const int GoodsNum = GoodsProperty.QUANTITY;
            public const int IsDropped = GoodsProperty.Artwork_autoDropped;
            public const int AfterRipeClientItemIds = GoodsProperty.HARVEST_GOODS;
            public const int GoodsRecyclePlanType = GoodsProperty.RecyclePlanType;
        }

        public static class PropertyDef
        {
            public const int GoodsId = GoodsProperty.ID;

            /// <summary>
            /// Order a character goods is working on; -1 when idle.
            /// </summary>
            public const int GoodsOrderId = (int)EntityDef.GoodsPropertyType.OderId;

            /// <summary>
            /// Server time a character goods started waiting for its next order.
            /// </summary>
            public const int GoodsWaitOrderTime = (int)EntityDef.GoodsPropertyType.OrderRecvTime;
        }

        /// <summary>
        /// The job a worker does on a goods: it ends DropNeedTime seconds after DropStartTime.
        /// </summary>
        public static class PropertyKeyDef
        {
            public const int DropNeedTime = GoodsProperty.BuildTime;
            public const int DropStartTime = GoodsProperty.StartTimestamp;
        }

        public enum PropIndex
        {
            Id = GoodsProperty.ID,
        }

        /// <summary>
        /// A goods in play (not locked, not unactivated) is producing and shows normally.
        /// </summary>
        public static class Status
        {
            public const GoodsState InProduction = GoodsState.Normal;
        }

        public static class GoodsApperanceState
        {
            public const GoodsState Normal = GoodsState.Normal;
        }
    }
}
