/*
 * Ad placement kinds with values 0 to 17 and no gaps; the spot number in each comment is the enum
 * value plus one, e.g. OrderAd 15 is spot_16.
 */
namespace Hotfix.Common.Utils
{
    public enum AdvertisingType
    {
        // 建造(spot_1)
        BuildAd = 0,

        // 体力(spot_2)
        PowerAd = 1,

        // 活动体力(spot_3)
        ActivityPowerAd = 2,

        // 材料(spot_4)
        MaterialAd = 3,

        // 城堡报酬(spot_5)
        CastleAd = 4,

        // 展示板报酬(spot_6)
        ExhibitionAd = 5,

        // 购买次数(spot_7)
        ShopAd = 6,

        // 魔力瓶(spot_8)
        BottleAd = 7,

        // 每日催眠(spot_9)
        DailyAd = 8,

        // 物品(spot_10)
        GoodsAd = 9,

        // 小精灵(spot_11)
        SpriteAd = 10,

        // 每日任务(spot_12)
        DailyTaskAd = 11,

        // 升级翻倍(spot_13)
        LevelUpAd = 12,

        // 刮刮乐(spot_14)
        ScratcherAd = 13,

        // 任务完成(spot_15)
        TaskCompleteAd = 14,

        // 订单(spot_16)
        OrderAd = 15,
        /// <summary>
        /// AdvertisingCafe 16 and AdvertisingIsland 17 carry no spot comment, unlike the members
        /// above.
        /// </summary>
        AdvertisingCafe = 16,
        AdvertisingIsland = 17,
    }
}
