namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Tabs of the shop panel, cast to int for ChangePage: the coin store is the first.
    /// </summary>
    public enum ShopPageType
    {
        Coin = 0,
    }
}
