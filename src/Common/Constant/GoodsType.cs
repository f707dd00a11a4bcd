namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Goods and reward kinds as the box, build and invite views name them: a reward box and a pet
    /// are goods types (GoodsTypeDef); gold, diamonds and no-ads days are reward resources
    /// (ResourceType); member days have no resource and are numbered apart.
    /// </summary>
    public enum GoodsType
    {
        RewardBox = GoodsTypeDef.TreasureBox,
        Pet = GoodsTypeDef.Character,
        GOLD = ResourceType.Gold,
        DIAMOND = ResourceType.Diamond,
        VIPDAYS = ResourceType.NoAds,
        MEMBERDAYS = 100,
    }
}
