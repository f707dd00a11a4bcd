namespace Hotfix.Common.Constant
{
    public static partial class UIDef
    {
    /// <summary>
    /// The 1xx codes cover main-scene HUD elements and the 2xx codes cover mystery-scene elements.
    /// </summary>
    public enum UiBlockType
    {
        /// <summary>
        /// 魔力图标
        /// </summary>
        MagicUi = 101,

        /// <summary>
        /// 工人图标
        /// </summary>
        WorkerUi = 102,

        /// <summary>
        /// 体力图标
        /// </summary>
        PowerUi = 103,

        /// <summary>
        /// 订单图标
        /// </summary>
        OrderUi = 104,

        /// <summary>
        /// 收藏品图标
        /// </summary>
        CollectionUi = 105,

        /// <summary>
        /// 商店图标
        /// </summary>
        ShopUi = 106,

        /// <summary>
        /// 前往图标
        /// </summary>
        GotoUi = 107,

        /// <summary>
        /// 铲子图标
        /// </summary>
        ShovelUi = 108,

        /// <summary>
        /// 任务图标
        /// </summary>
        TaskUi = 109,

        /// <summary>
        /// No 113 exists. New codes must not reuse a number already held by another member.
        /// </summary>
        HeroUi = 110,

        /// <summary>
        /// 目录按钮
        /// </summary>
        ButtonContent = 111,

        /// <summary>
        /// 好友按钮
        /// </summary>
        ButtonFriend = 112,

        /// <summary>
        /// 看广告按钮
        /// </summary>
        ButtonAd = 114,

        /// <summary>
        /// 魔力瓶按钮
        /// </summary>
        AdBottle = 115,

        /// <summary>
        /// 无广告按钮
        /// </summary>
        ButtonNoAds = 116,
        /// <summary>
        /// 任务按钮
        /// </summary>
        GameTask = 117,

        /// <summary>
        /// 图鉴
        /// </summary>
        MysteryCollectionUi = 201,

        /// <summary>
        /// 商店
        /// </summary>
        MysteryShopUi = 202,

        /// <summary>
        ///铲子
        /// </summary>
        MysteryShovelUi = 203,

        /// <summary>
        ///好友
        /// </summary>
        MysteryFriend = 204,

        /// <summary>
        /// 维护
        /// </summary>
        MysteryMaintain = 205
    }
    }
}
