// ReSharper disable InconsistentNaming

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Compile-time constants shared across the client. The three scene ids here hold the same
    /// values, 1 to 3, as the main, mystery and paradise bay ids in SceneDef, so a change to one
    /// set must be mirrored in the other.
    /// </summary>
    public static class AppDef
    {
        public const int DefaultSceneId = 1;
        public const int MysterySceneId = 2;
        public const int ParadiseBaySceneId = 3;

        public const string THIRDLOGINCODE = "K#K#K#K";

        /// <summary>
        /// Both routes are path strings that begin with a slash, as ComponentRootPath does.
        /// </summary>
        public const string RouteAccount = "/account";
        public const string RouteCommand = "/command";

        /// <summary>
        /// App and channel ids are kept as strings, not numbers.
        /// </summary>
        public const string DefaultAppId = "1";
        public const string DefaultChannelId = "0";
        public const string DefaultChannelName = "default";

        public const string ComponentRootPath = "/";

        public const string UndefinePrefab = "";

        public const int DefaultBindingDepth = 1;

        public const long LoadingTimeMinimum = 300;

        public const float PlayerDataSyncInterval = 10f; //玩家数据同步间隔

        public const int PlayerDataSyncMethod = 0; //玩家数据同步方式

        public const string CloseAnimationName = "TongYongXiaoShi";

        /// <summary>
        /// 玩家订单数据本地存储Key前缀，需拼接玩家ID以区分账号
        /// </summary>
        public const string PlayerOrderDataPrefsKey = "PlayerOrderData";

        /// <summary>
        /// 控制是否显示红点（角标）提醒的开关
        /// <para>true = 显示红点提醒</para>
        /// <para>false = 关闭所有红点提醒</para>
        /// </summary>
        public const bool DebugBadgeEnabled = false;
    }

    public static class AudioDef
    {
        public const string AudioRootName = "Audio";
    }
}
