using Hotfix.Common.Constant;

namespace Hotfix.Game.Modules.Player
{
    /// <summary>
    /// Goods property keys under the server's field names: the object a goods carries
    /// (GoodsDef.ObjType) and its first parameter, e.g. a hero's index.
    /// </summary>
    public static class eGoodsProp
    {
        public const int ObjType = GoodsProperty.ObjType;
        public const int ObjParam1 = GoodsProperty.ObjParam1;
    }
}
