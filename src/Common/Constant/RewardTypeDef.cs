/*
 * Reward kinds numbered 0 to 8; Power is 4 here, not ResourceType's 7.
 */
namespace Hotfix.Common.Constant
{
    public enum RewardTypeDef
    {
        None = 0,
        Diamond = 1,
        Gold = 2,
        Goods = 3,
        Power = 4,
        ActivityPower = 5,
        TicketLow = 6,
        TicketMiddle = 7,
        TicketHigh = 8
    }
}
