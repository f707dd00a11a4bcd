/*
 * Shop item cost currencies: diamond, coin and three ticket tiers, numbered 1 to 5.
 */
namespace Hotfix.Common.Constant
{
    public enum ShopItemCostType
    {
        Diamond = 1,
        Coin = 2,
        TicketLow = 3,
        TicketMiddle = 4,
        TicketHigh = 5
    }
}
