using Hotfix.Common.Constant;

namespace Hotfix.Game.UI
{
    /// <summary>
    /// Constants of the game's views: asset roots, the goods property keys the buildings read and
    /// the function config ids they look up.
    /// </summary>
    public static class Constant
    {
        public const string AssetPathBundle = "Assets/Bundles/";
        public const string AssetPathUI = AssetPathBundle + "UI/";

        /// <summary>
        /// Goods property keys: a character's bound order is its order id (-1 when none), its hero is
        /// looked up by its goods id; the others are GoodsProperty's.
        /// </summary>
        public static class PropertyType
        {
            public const int BindNpcEntityId = (int)EntityDef.GoodsPropertyType.OderId;
            public const int HeroEntityId = (int)EntityDef.GoodsPropertyType.GoodsId;
            public const int BuildStartTime = GoodsProperty.StartTimestamp;
            public const int BuildNeedTime = GoodsProperty.BuildTime;
            public const int OnceBuildComplete = GoodsProperty.OnceBuildComplete;
            public const int IsBackUp = GoodsProperty.IsBackUp;
        }

        /// <summary>
        /// Function config ids (FunctionUtils): the remaining build seconds at or below which a
        /// build completes at once, and the scene level above which a hero's goods completes its
        /// order on click.
        /// </summary>
        public static class ConstDefines
        {
            public const int CompleteBuildCondition = FunctionIdDef.BuildFreelyTime;
            public const int HeroStayBtn = 3001;
        }
    }
}
