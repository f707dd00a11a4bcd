using Clientproto;

namespace Hotfix.Common.Constant
{
    /// <summary>
    /// Shop types of purchases.
    /// </summary>
    public static class ShopTypeDef
    {
        public const EmShopType NoAds = EmShopType.NoAds;
    }
}
