namespace Hotfix.Common.Constant
{
    /// <summary>
    /// These numbers differ from RewardTypeDef (Power is 7 here but 4 there), so the two enums
    /// cannot be cast into each other.
    /// </summary>
    public enum ResourceType
    {
        None = 0,
        Diamond = 1,
        Gold = 2,
        Item = 3,
        Exp = 4,
        Level = 5,
        Stars = 6,
        Power = 7,
        Worker = 8,
        Key = 9,
        Activity = 10,
        ExpBook = 11,
        CastleExp = 12,
        MaintainScore = 13,
        ActivityPower = 14,
        TicketLow = 15,
        TicketMiddle = 16,
        TicketHigh = 17,
        NoAds = 18,
        HeroExp = 19,
        // Other names: coin is gold, gem is diamond.
        Coin = Gold,
        Gem = Diamond,
        Wood = 20,
        // The level rewards' names: the strong currency is diamond, the weak one gold.
        StrongSpeed = Diamond,
        WeakSpeed = Gold,
    }
}
