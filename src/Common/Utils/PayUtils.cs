/*
 * Prepares and interprets in-app purchase data for the pay module. FulfillPayContext stamps a
 * C2S_PayBuy request with the platform id and app id. It also fills the one payload that matches
 * the request's ShopType, using the PayConf table row keyed by GoodsId. GetPayId and GetProductId
 * later read that payload back and map its PayId to a store product id. Further helpers check
 * whether an order may finish in a scene and whether the configured platform id fits the running
 * platform. Others format the per-platform OrderData of a C2S_PayPayed message and turn IAP
 * failures into a PayErrorDef code with localized text.
 */
using System;
using Clientproto;
using Game;
using Game.Constant;
using Game.Core.Configs;
using Game.Core.IAP;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Pay;
using UnityEngine;
using UnityEngine.Purchasing;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using Logger = vFrame.Core.Loggers.Logger;
using RuntimePlatform = UnityEngine.RuntimePlatform;

namespace Hotfix.Common.Utils
{
    public static class PayUtils
    {
        /// <summary>
        /// Each shop type writes a different payload field (BuyDiamond, BuyWorker, BuyGift and so
        /// on), and only the field matching ShopType is set here; GetPayId(context) relies on that
        /// same pairing to find the PayId.
        /// </summary>
        public static void FulfillPayContext(GameApp gameApp, C2S_PayBuy context)
        {
            var config = gameApp.GetGameConfig();
            var reader = gameApp.GetConfigReader();
            // Pt and AppId are set before the switch, so they are filled even when the shop type
            // is unhandled and no payload is written.
            context.Pt = GetPayPlatformId();
            context.AppId = config.appId;
            // ShopType travels as an int and is cast here; values outside the handled cases reach
            // the default branch.
            var shopType = (EmShopType)context.ShopType;
            switch (shopType)
            {
                case EmShopType.PuChangLuShi:
                    {
                        // GoodsId is looked up in the GiftId column of the table for this shop
                        // type, and the payload copies that row's fields so the request carries
                        // the configured price and PayId.
                        var record = reader.GetRecord<PayConf_DiamondShop_Record>(nameof(PayConf_DiamondShop_Record.GiftId), context.GoodsId);
                        context.BuyDiamond = new PayBuyDiamond()
                        {
                            GiftId = record.GiftId,
                            Price = record.Price,
                            Reward = record.Reward,
                            PayId = record.PayId
                        };
                    }
                    break;
                case EmShopType.DaJiangYouZhu:
                    {
                        var record = reader.GetRecord<PayConf_Artisan_Record>(nameof(PayConf_Artisan_Record.GiftId), context.GoodsId);
                        context.BuyWorker = new PayBuyWorker()
                        {
                            GiftId = record.GiftId,
                            Number = record.Number,
                            Time = record.Time,
                            Price = record.Price,
                            PayId = record.PayId
                        };
                    }
                    break;
                case EmShopType.LiBao:
                    {
                        var record = reader.GetRecord<PayConf_Gift_Record>(nameof(PayConf_Artisan_Record.GiftId), context.GoodsId);
                        context.BuyGift = new PayBuyGift()
                        {
                            GiftId = record.GiftId,
                            Types_ = record.Types_,
                            Trigger = record.Trigger,
                            TriggerConditions = record.TriggerConditions,
                            Reward = record.Reward,
                            Price = record.Price,
                            PayId = record.PayId,
                            SceneId = record.SceneId
                        };
                    }
                    break;
                case EmShopType.YouLi:
                    {
                        var record = reader.GetRecord<PayConf_Islands_Record>(nameof(PayConf_Islands_Record.GiftId), context.GoodsId);
                        context.BuyIsland = new PayBuyIsland()
                        {
                            GiftId = record.GiftId,
                            Price = record.Price,
                            PayId = record.PayId,
                            AreaId = record.AreaId,
                            SceneId = record.SceneId
                        };
                    }
                    break;
                case EmShopType.DailyShopGift:
                    {
                        var record = reader.GetRecord<PayConf_DailyGift_Record>(nameof(PayConf_DailyGift_Record.GiftId), context.GoodsId);
                        // The daily gift's Time column is sent as LimitTime, whereas the worker
                        // and no-ads payloads keep the name Time.
                        context.BuyDailyGift = new PayBuyDailyGift
                        {
                            GiftId = record.GiftId,
                            Reward = record.Reward,
                            LimitTime = record.Time,
                            Level = record.Level,
                            Price = record.Price,
                            PayId = record.PayId
                        };
                    }
                    break;
                case EmShopType.CommonGift:
                    {
                        var record = reader.GetRecord<PayConf_CommGift_Record>(nameof(PayConf_CommGift_Record.GiftId), context.GoodsId);
                        context.BuyCommGift = new PayBuyCommGift
                        {
                            GiftId = record.GiftId,
                            Reward = record.Reward,
                            Price = record.Price,
                            PayId = record.PayId
                        };
                    }
                    break;
                case EmShopType.NoAds:
                    {
                        var record = reader.GetRecord<PayConf_NOADS_Record>(nameof(PayConf_NOADS_Record.GiftId), context.GoodsId);
                        context.BuyNoAds = new PayBuyNoAds
                        {
                            GiftId = record.GiftId,
                            Time = record.Time,
                            Price = record.Price,
                            PayId = record.PayId,
                            Diamond = record.Diamond
                        };
                    }
                    break;
                // Unknown shop types only log; the request then has no payload and
                // GetPayId(context) returns 0 for it.
                default:
                    Logger.Error(LogTagDef.IAP, "Unhandled PayShopType: {0}", context.ShopType);
                    break;
            }
        }

        /// <summary>
        /// Returns 0 when the payload for the request's ShopType is absent, for example before
        /// FulfillPayContext ran or for an unhandled type, so 0 means no PayId.
        /// </summary>
        public static int GetPayId(this C2S_PayBuy context)
        {
            var shopType = (EmShopType) context.ShopType;
            switch (shopType)
            {
                case EmShopType.PuChangLuShi:
                    return context.BuyDiamond?.PayId ?? 0;
                case EmShopType.DaJiangYouZhu:
                    return context.BuyWorker?.PayId ?? 0;
                case EmShopType.LiBao:
                    return context.BuyGift?.PayId ?? 0;
                case EmShopType.YouLi:
                    return context.BuyIsland?.PayId ?? 0;
                case EmShopType.DailyShopGift:
                    return context.BuyDailyGift?.PayId ?? 0;
                case EmShopType.CommonGift:
                    return context.BuyCommGift?.PayId ?? 0;
                case EmShopType.NoAds:
                    return context.BuyNoAds?.PayId ?? 0;
                default:
                    Logger.Error(LogTagDef.IAP, "Unhandled PayShopType: {0}", context.ShopType);
                    return 0;
            }
        }

        public static string GetProductId(this C2S_PayBuy context, GameApp gameApp)
        {
            var payId = GetPayId(context);
            // A PayId of 0 or less is treated as absent and yields an empty product id without
            // touching the config.
            if (payId <= 0)
                return string.Empty;
            // Maps PayId to the store ProductId through PayConf_Pay_Record; a null record also
            // gives an empty string.
            var record = gameApp.GetConfigReader().GetRecord<PayConf_Pay_Record>(nameof(PayConf_Pay_Record.PayId), payId);
            return record != null ? record.ProductId : string.Empty;
        }

         /// <summary>
         /// Uses the same per-type tables as FulfillPayContext but reads PayId straight from the
         /// config row for giftId instead of from a filled request; unhandled types log and return
         /// 0.
         /// </summary>
         public static int GetPayId(GameApp gameApp, EmShopType shopType, int giftId)
        {
            var reader = gameApp.GetConfigReader();
            switch (shopType)
            {
                case EmShopType.PuChangLuShi:
                {
                    return reader.GetRecord<PayConf_DiamondShop_Record>(nameof(PayConf_DiamondShop_Record.GiftId), giftId).PayId;
                }
                case EmShopType.DaJiangYouZhu:
                {
                    return reader.GetRecord<PayConf_Artisan_Record>(nameof(PayConf_Artisan_Record.GiftId), giftId).PayId;
                }
                case EmShopType.LiBao:
                {
                    return reader.GetRecord<PayConf_Gift_Record>(nameof(PayConf_Gift_Record.GiftId), giftId).PayId;
                }
                case EmShopType.YouLi:
                {
                    return reader.GetRecord<PayConf_Islands_Record>(nameof(PayConf_Islands_Record.GiftId), giftId).PayId;
                }
                case EmShopType.DailyShopGift:
                {
                    return reader.GetRecord<PayConf_DailyGift_Record>(nameof(PayConf_DailyGift_Record.GiftId), giftId).PayId;
                }
                case EmShopType.CommonGift:
                {
                    return reader.GetRecord<PayConf_CommGift_Record>(nameof(PayConf_CommGift_Record.GiftId), giftId).PayId;
                }
                case EmShopType.NoAds:
                {
                    return reader.GetRecord<PayConf_NOADS_Record>(nameof(PayConf_NOADS_Record.GiftId), giftId).PayId;
                }
                default:
                    {
                        Logger.Error(LogTagDef.IAP, "Unhandled PayShopType: {0}", shopType);
                        return 0;
                    }
            }
        }
         
        /// <summary>
        /// Decides whether an order for this gift may be completed while the player is in sceneId.
        /// Diamond and no-ads orders pass anywhere, as does any unhandled type after logging, while
        /// the other types compare the gift row's scene with sceneId.
        /// </summary>
        public static bool CanOrderProcessInScene(GameApp gameApp, EmShopType shopType, int giftId, int sceneId)
        {
            var reader = gameApp.GetConfigReader();
            switch (shopType)
            {
                case EmShopType.PuChangLuShi:
                {
                    //钻石的订单可以在任意场景完成处理
                    return true;
                }
                case EmShopType.DaJiangYouZhu:
                {
                    return reader.GetRecord<PayConf_Artisan_Record>(nameof(PayConf_Artisan_Record.GiftId), giftId).SceneId == sceneId;
                }
                case EmShopType.LiBao:
                {
                    return reader.GetRecord<PayConf_Gift_Record>(nameof(PayConf_Gift_Record.GiftId), giftId).SceneId == sceneId;
                }
                case EmShopType.YouLi:
                {
                    return reader.GetRecord<PayConf_Islands_Record>(nameof(PayConf_Islands_Record.GiftId), giftId).SceneId == sceneId;
                }
                // Daily gifts are matched on the GiftScene column rather than SceneId.
                case EmShopType.DailyShopGift:
                {
                    //场景礼包，要求在指定场景完成处理
                    return reader.GetRecord<PayConf_DailyGift_Record>(nameof(PayConf_DailyGift_Record.GiftId), giftId).GiftScene == sceneId;
                }
                case EmShopType.CommonGift:
                {
                    return reader.GetRecord<PayConf_CommGift_Record>(nameof(PayConf_CommGift_Record.GiftId), giftId).SceneId == sceneId;
                }
                case EmShopType.NoAds:
                {
                    return true;
                }
                default:
                {
                    Logger.Error(LogTagDef.IAP, "Unhandled PayShopType: {0}", shopType);
                    return true;
                }
            }
        }

        /// <summary>
        /// Returns (true, empty) when the configured platformId suits the running platform, else
        /// (false, message). Android accepts any id; iOS, the editors and the WSA players each
        /// require the same id that GetPayPlatformId returns for them.
        /// </summary>
        public static (bool, string) ValidatePlatform(string platformId)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return (true, string.Empty);
                case RuntimePlatform.IPhonePlayer:
                    if (platformId != "appstore")
                        return (false, "You must set platformId to 'appstore' in GameConfig in order to enable IAP ability in iOS.");
                    break;
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    if (platformId != "sqrush")
                        return (false, "You must set platformId to 'sqrush' in GameConfig in order to enable IAP ability in editor mode.");
                    break;
                case RuntimePlatform.WSAPlayerX86:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerARM:
                    if (platformId != "winstore")
                        return (false, "You must set platformId to 'winstore' in GameConfig in order to enable IAP ability in editor mode.");
                    break;
                default:
                    // Platforms outside this list throw instead of returning false, so callers on
                    // other targets must handle IndexOutOfRangeException.
                    throw new IndexOutOfRangeException("Unhandled runtime platform: " + Application.platform);
            }

            // Reached through the break of a case whose id matched.
            return (true, string.Empty);
        }

        /// <summary>
        /// Writes the platform-specific proof of payment into data.OrderData, with platformId
        /// selecting the format.
        /// </summary>
        public static void FulfillOrderData(GameApp gameApp, C2S_PayPayed data, PayModule.OrderContext orderContext, string platformId)
        {
            switch (platformId)
            {
                // The editor format joins order id, transaction id and product id with '|'. For
                // example, order A, transaction B and a PayId whose row has product P give
                // "A|B|P", and an unknown PayId leaves the last part empty.
                case "sqrush":
                    {
                        var orderId = orderContext.OrderId;
                        var transId = orderContext.TransactionID;
                        var productId = GetProductId(gameApp, orderContext.PayId);
                        var orderData = $"{orderId}|{transId}|{productId}";
                        data.OrderData = orderData;
                    }
                    break;
                // Google Play sends the store receipt unchanged.
                case "googleplay":
                    data.OrderData = orderContext.Receipt;
                    break;
                case "appstore":
                    {
                        // JsonUtility serializes AppStoreOrderData's public fields, so the JSON
                        // keys are orderId, transactionId and receipt.
                        var json = JsonUtility.ToJson(new AppStoreOrderData(orderContext.OrderId, orderContext.TransactionID, orderContext.Receipt));
                        data.OrderData = json;
                    }
                    break;
                default:
                    // Any other platform id throws IndexOutOfRangeException.
                    throw new IndexOutOfRangeException("Unhandled platformId: " + platformId);
            }
        }

        public static string GetProductId(GameApp gameApp, int payId)
        {
            // The null-conditional read means a missing PayConf_Pay_Record yields an empty string
            // rather than a null reference.
            var id = gameApp.GetConfigReader().GetRecord<PayConf_Pay_Record>(nameof(PayConf_Pay_Record.PayId), payId)?.ProductId;
            return id ?? string.Empty;
        }
        
        /// <summary>
        /// Pairs an error code with its localized message, looked up through PayDef's localized-id
        /// mapping.
        /// </summary>
        public static (PayErrorDef, string) GetErrorTuple(PayErrorDef error)
        {
            return (error, GetErrorMessage(error));
        }
        
        /// <summary>
        /// IAP errors are moved into the PayErrorDef range by adding 2000 to their numeric value,
        /// so an IAPError whose value is n maps to the PayErrorDef whose value is n + 2000.
        /// </summary>
        public static (PayErrorDef, string) GetErrorTuple(IAPError error, PurchaseFailureReason storeError = PurchaseFailureReason.Unknown)
        {
            if (error == IAPError.PurchaseFailed)
            {
                // For a failed purchase the code stays the shifted PurchaseFailed value, while the
                // message depends on the store's failure reason.
                var sdkErrorDef = (PayErrorDef)((int)error + 2000);
                switch (storeError)
                {
                    case PurchaseFailureReason.UserCancelled:
                    {
                        return (sdkErrorDef, LocalizationUtils.GetLocalizedText("ID_PAY_USER_CANCELED"));
                    }
                    default:
                    {
                        var storeFailError = PayDef.ToErrorMessageLocalizedId(PayErrorDef.IAP_StorePurchaseError);
                        // Other store reasons reuse the IAP_StorePurchaseError text with the
                        // reason passed as its format argument, so the enum name appears in the
                        // message.
                        return (sdkErrorDef, string.Format(LocalizationUtils.GetLocalizedText(storeFailError), storeError));
                    }
                }
            }
            // Every other IAP error takes the shifted code's own localized message.
            return GetErrorTuple((PayErrorDef)((int)error + 2000));
        }
        
        private static string GetErrorMessage(PayErrorDef error)
        {
            return LocalizationUtils.GetLocalizedText(PayDef.ToErrorMessageLocalizedId(error));
        }

        /// <summary>
        /// Maps the running platform to the payment platform id sent as Pt in FulfillPayContext;
        /// unlisted platforms fall back to payPlatformId from the game config.
        /// </summary>
        public static string GetPayPlatformId()
        {
            switch (Application.platform)
            {
                case RuntimePlatform.Android:
                    return "googleplay";
                case RuntimePlatform.IPhonePlayer:
                    return "appstore";
                case RuntimePlatform.OSXEditor:
                case RuntimePlatform.WindowsEditor:
                    return "sqrush";
                case RuntimePlatform.WSAPlayerARM:
                case RuntimePlatform.WSAPlayerX64:
                case RuntimePlatform.WSAPlayerX86:
                    return "winstore";
                default:
                    return Singleton<GameApp>.Instance().GetGameConfig().payPlatformId;
            }
        }

        /// <summary>
        /// Payload for the App Store branch of FulfillOrderData; its public field names become the
        /// JSON keys as written.
        /// </summary>
        private class AppStoreOrderData
        {
            public string orderId;
            public string transactionId;
            public string receipt;

            public AppStoreOrderData(string orderId, string transactionId, string receipt)
            {
                this.orderId = orderId;
                this.transactionId = transactionId;
                this.receipt = receipt;
            }
        }
    }
}
