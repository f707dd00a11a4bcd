/*
 * Payment constants: a switch that turns each PayErrorDef value into the localization key of its
 * message, and the ordered list of shipping processor types. Most keys are ID_PAY_ followed by the
 * error name in upper snake case. IAP_NotInitialized adds SDK, and IAP_StorePurchaseError drops
 * the IAP part.
 */
using System;
using System.Collections.Generic;
using Hotfix.Game.Modules.Pay.Shipping;

namespace Hotfix.Common.Constant
{
    public static class PayDef
    {
        /// <summary>
        /// Returns a localization key, not the message text. A PayErrorDef value with no case here,
        /// such as a new enum member or an integer cast to the enum, throws
        /// ArgumentOutOfRangeException carrying that value rather than returning a fallback key.
        /// </summary>
        public static string ToErrorMessageLocalizedId(PayErrorDef error)
        {
            switch (error)
            {
                case PayErrorDef.Unknown:
                    return "ID_PAY_UNKNOWN_ERROR";
                case PayErrorDef.CreateOrderFailed:
                    return "ID_PAY_CREATE_ORDER_FAILED";
                case PayErrorDef.PayPlatformSettingError:
                    return "ID_PAY_PLATFORM_SETTING_ERROR";
                case PayErrorDef.PurchaseProcessing:
                    return "ID_PAY_PURCHASE_PROCESSING";
                case PayErrorDef.PayConfigNotFound:
                    return "ID_PAY_CONFIG_NOT_FOUND";
                case PayErrorDef.UploadOrderPaidFailed:
                    return "ID_PAY_UPLOAD_ORDER_PAID_FAILED";
                case PayErrorDef.ServerDataError:
                    return "ID_PAY_SERVER_DATA_ERROR";
                case PayErrorDef.ShipFailed:
                    return "ID_PAY_SHIP_FAILED";
                case PayErrorDef.UploadOrderShippedFailed:
                    return "ID_PAY_UPLOAD_ORDER_SHIPPED_FAILED";
                case PayErrorDef.IAP_Error:
                    return "ID_PAY_IAP_ERROR";
                case PayErrorDef.IAP_NotInitialized:
                    return "ID_PAY_IAP_SDK_NOT_INITIALIZED";
                case PayErrorDef.IAP_NoProduct:
                    return "ID_PAY_IAP_NO_PRODUCT";
                case PayErrorDef.IAP_PurchaseProcessing:
                    return "ID_PAY_IAP_PURCHASE_PROCESSING";
                case PayErrorDef.IAP_ReceiptValidationFailed:
                    return "ID_PAY_IAP_RECEIPT_VALIDATION_FAILED";
                case PayErrorDef.IAP_StorePurchaseError:
                    return "ID_PAY_STORE_PURCHASE_ERROR";
                default:
                    throw new ArgumentOutOfRangeException(nameof(error), error, null);
            }
        }
        
        /// <summary>
        /// Processor types from the Pay.Shipping namespace, kept in the written order. The list can
        /// still be changed at runtime even though the field is readonly.
        /// </summary>
        public static readonly List<Type> ShippingProcessors = new List<Type>
        {
            typeof(POSPDiamondShop),
            typeof(POSPGiftShop),
            typeof(POSPWorkerShop),
            typeof(POSPBuyLand),
            typeof(POSPDailyGiftShop),
            typeof(POSPGrowFund),
            typeof(POSPNoAdsShop)
        };
    }
}
