namespace Game.Core.IAP
{
    /// <summary>
    /// Errors of the IAP controller. PayUtils maps them onto PayErrorDef by adding 2000
    /// (PurchaseFailed → IAP_StorePurchaseError), so the numbers follow that list.
    /// </summary>
    public enum IAPError
    {
        None = 0,
        NotInitialized = 1,
        NoProduct = 2,
        PurchaseProcessing = 3,
        ReceiptValidationFailed = 4,
        PurchaseFailed = 5,
    }
}
