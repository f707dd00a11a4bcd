using UnityEngine.Purchasing;

namespace Game.Core.IAP
{
    /// <summary>
    /// A purchase the store holds as paid but not yet confirmed by the game.
    /// </summary>
    public class IAPPurchaseData
    {
        public Product Product { get; }
        public string Receipt { get; }

        public IAPPurchaseData(Product product)
        {
            Product = product;
            Receipt = product.receipt;
        }
    }
}
