// Protocol codes of Clientproto that are carried as plain integers (Action.action_id,
// C2S_PayBuy.shop_type, PayedGift.shop_type, S2C_PayPayed.shop_type, the keys of
// S2C_Login.records). They are written in C# rather than .proto because protoc's C# generator
// always rewrites enum member names to PascalCase, and these members are spelled otherwise.
namespace Clientproto
{
    /// <summary>
    /// Server codes of the player actions (Action.ActionId).
    /// </summary>
    public enum ACTION
    {
        INVALID = 0,
        MOVE_GOODS = 1,
        MERGE_GOODS_TO_NEW = 2,
        COLLECT_GOODS = 3,
        DIG_NPC = 4,
        BUILD = 5,
        UNLOCK_AREA = 6,
        ACTIVATE_AREA = 7,
        ACTIVATION_ACTIVITY = 8,
        PURCHASE_ACTIVITY_VOUCHER = 9,
        RECEIVE_ACTIVITY_REWARD = 10,
        PURCHASE_SHOP = 11,
        REFRESH_SHOP = 12,
        RECEIVE_RECHARGE_RESOURCES_REWARD = 13,
        UNLOCK_LIMITED_GIFT = 14,
        UPGRADE_WHITER = 15,
        RECIPE_GENERATE = 16,
        RECIPE_ACCEPT = 17,
        RECIPE_SUBMIT = 18,
        RECIPE_SPEED_UP = 19,
        MANUAL_SHOP_BUY_GOODS = 20,
        MANUAL_SHOP_OPEN_TIME_RAFRESH = 21,
        MANUAL_SHOP_LOTTERY_REFRESH = 22,
        MANUAL_SHOP_LOTTERY_BUY_GOODS = 23,
        CHANGE_TREE_POSITION = 24,
    }

    /// <summary>
    /// Shops that sell for real money. Each shop has several names: the pay-config one
    /// (PuChangLuShi, DaJiangYouZhu, LiBao, YouLi, DailyShopGift, CommonGift, NoAds), the one the
    /// purchase callers use, and the one the shipping processors register under.
    /// </summary>
    public enum EmShopType
    {
        // Diamond shop (PayConf DiamondShop).
        PuChangLuShi = 1,
        Diamond = 1,
        TypeDiamondShop = 1,

        // Worker (artisan) shop (PayConf Artisan).
        DaJiangYouZhu = 2,
        Artisan = 2,
        TypeWorkerShop = 2,

        // Gift packs (PayConf Gift).
        LiBao = 3,
        Gift = 3,
        TypeGiftShop = 3,

        // Island (land) packs (PayConf Islands).
        YouLi = 4,
        EmShop_Island = 4,
        NewLandPack = 4,
        TypeBuyLand = 4,

        // Daily gifts (PayConf DailyGift).
        DailyShopGift = 5,
        DailyGift = 5,
        TypeDailyGift = 5,

        // Activity gifts (PayConf CommGift): the grow fund's table, so its shop type.
        CommonGift = 8,

        // No-ads pass (PayConf NOADS).
        NoAds = 7,
        TypeNoAds = 7,

        // Grow fund (monthly bonus).
        Emonthbonus = 8,
        TypeGrowGund = 8,
    }
}
