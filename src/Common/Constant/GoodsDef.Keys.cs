namespace Hotfix.Common.Constant
{
    public static partial class GoodsDef
    {
        /// <summary>
        /// Goods property keys: the same keys as GoodsProperty's.
        /// </summary>
        public const int BuildStartTimeStamp = GoodsProperty.StartTimestamp;
        public const int BuildTimeStamp = GoodsProperty.StartTimestamp;
        public const int BuildTime = GoodsProperty.BuildTime;
        public const int Type = GoodsProperty.GOODS_TYPE;
        public const int CessenId = GoodsProperty.ID;

        /// <summary>
        /// Goods id of the pastry cook, who takes no orders before scene level 3 until the first
        /// cooking task is done. The goods tables here have no pastry cook, so 0 matches none.
        /// </summary>
        public const int NpcCakeId = 0;

        /// <summary>
        /// Object types a goods can carry (property ObjType); a hero goods (a character) has its
        /// hero's data.
        /// </summary>
        public static class ObjType
        {
            public const int Hero = (int)GoodsTypeDef.Character;
        }
    }
}
