using Newtonsoft.Json;

namespace Game.Core.IAP
{
    /// <summary>
    /// The outer receipt the store gives a purchase: {"Store", "TransactionID", "Payload"}.
    /// </summary>
    public class IAPReceipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;

        /// <summary>
        /// Null when the text is not such a receipt.
        /// </summary>
        public static IAPReceipt FromJson(string json)
        {
            return IAPJson.TryParse<IAPReceipt>(json);
        }
    }

    /// <summary>
    /// The payload of a Google Play receipt: the purchase's own JSON and its signature.
    /// </summary>
    public class IAPReceiptPayload
    {
        public string json;
        public string signature;

        public static IAPReceiptPayload FromJson(string json)
        {
            return IAPJson.TryParse<IAPReceiptPayload>(json);
        }
    }

    internal static class IAPJson
    {
        public static T TryParse<T>(string json) where T : class
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                return JsonConvert.DeserializeObject<T>(json);
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
