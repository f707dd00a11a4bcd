/*
 * Activity kinds: Compound 1 through GrowFund 13 in sequence, then ActGift 20 and a block from 31
 * to 35.
 */
namespace Hotfix.Game.Modules.Activity
{
    public enum ActivityType
    {
        Compound = 1,
        Hew,
        Build,
        SpecialIsland,
        Order,
        Shop,
        Craftsman,
        CurrencyConverter,
        Crop,
        Merge,
        TreasureHunt,
        ActivityIsland,
        GrowFund,

        ActGift = 20,

        // 商城 活动 特殊小岛...
        MythicalIsland = 31,
        DragonHunt = 32,
        MoneyHunt = 33,
        TreasureLand = 34,
        VipLimitTimeFree = 35,
    }
}
