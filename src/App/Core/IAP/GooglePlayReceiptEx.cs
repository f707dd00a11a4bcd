using UnityEngine.Purchasing.Security;

namespace Game.Core.IAP
{
    /// <summary>
    /// A Google Play purchase as its receipt payload describes it. obfuscatedAccountId carries the
    /// game server's order id, given to the store when the purchase was made.
    /// </summary>
    public class GooglePlayReceiptEx : IPurchaseReceipt
    {
        public string orderId;
        public string packageName;
        public string productId;
        public long purchaseTime;
        public int purchaseState;
        public string purchaseToken;
        public string obfuscatedAccountId;
        public bool acknowledged;

        public static GooglePlayReceiptEx FromJson(string json)
        {
            return IAPJson.TryParse<GooglePlayReceiptEx>(json);
        }
    }
}
