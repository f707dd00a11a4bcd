using UnityEngine.Purchasing;

namespace Game.Core.IAP
{
    /// <summary>
    /// How the last purchase ended: paid (with its transaction and receipt) or failed (why).
    /// </summary>
    public class IAPPurchaseResult
    {
        public bool Completed { get; private set; }
        public IAPError FailureError { get; private set; }
        public PurchaseFailureReason FailureReason { get; private set; }
        public string TransactionID { get; private set; }
        public string Receipt { get; private set; }

        /// <summary>
        /// Copies the product's transaction ID and receipt as they are at this moment.
        /// FailureReason stays at its default value.
        /// </summary>
        public static IAPPurchaseResult Paid(Product product)
        {
            return new IAPPurchaseResult
            {
                Completed = true,
                FailureError = IAPError.None,
                TransactionID = product.transactionID,
                Receipt = product.receipt,
            };
        }

        /// <summary>
        /// TransactionID and Receipt stay null for a failed purchase.
        /// </summary>
        public static IAPPurchaseResult Failed(PurchaseFailureReason reason)
        {
            return new IAPPurchaseResult
            {
                Completed = false,
                FailureError = IAPError.PurchaseFailed,
                FailureReason = reason,
            };
        }
    }
}
