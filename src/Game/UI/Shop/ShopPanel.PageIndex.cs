namespace Hotfix.Game.UI.Shop
{
    public partial class ShopPanel
    {
        /// <summary>
        /// Tab indexes for ChangePage; the gold store is the first tab.
        /// </summary>
        public static class ShopPageIndex
        {
            public const int GoldStore = 0;
        }
    }
}
