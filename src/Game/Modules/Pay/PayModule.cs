/*
 * Drives in-app purchases from server order creation through store payment, server upload of the
 * payment, store confirmation, item delivery and upload of the delivery record, and resumes orders
 * that stopped partway. PurchaseInternal runs these steps in order, and each step advances an
 * OrderContext's OrderState; RestorePurchaseInternal resumes an order from whatever state it
 * holds. On login, CombineIAPAndRemoteOrders merges pending store purchases with the server's
 * paid-gift list into the in-memory order table. Each AfterEnterScene event then replays the
 * orders in that table that the current scene allows. A single _purchasing flag keeps a purchase
 * and a restore from running at the same time, and delivery goes through one shipping processor
 * per shop type, built when the module activates.
 */
namespace Hotfix.Game.Modules.Pay
{
    using Clientproto;
    using global::Hotfix.Common.Constant;
    using global::Hotfix.Common.Utils;
    using global::Game.Core.IAP;
    using Cysharp.Threading.Tasks;
    using EventLog;
    using global::Game;
    using global::Game.Network;
    using global::Hotfix.Engine.Base.Components;
    using global::Hotfix.Engine.Module;
    using LitJson;
    using Player;
    using Player.Actions;
    using Scene;
    using Shipping;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Text;
    using UnityEngine;
    using UnityEngine.Purchasing;
    using UnityEngine.Purchasing.Security;
    using vFrame.Core.Events;
    using vFrame.Core.Singletons;
    using XlsxConvert.Auto.PayConf;
    using EventIdDef = global::Game.Constant.EventIdDef;
    using HotfixAppSingleton = global::Hotfix.Engine.Base.Singletons.Singleton<global::Hotfix.Engine.HotfixApp>;
    using ServerType = global::Game.Constant.ServerType;
    using ServiceType = global::Game.Constant.ServiceType;

    /// <summary>
    ///     订单生命周期：
    ///         创建订单->支付成功->上传支付成功->确认IAP支付成功->发货->上传发货结果
    ///
    ///     漏单场景，需要恢复：
    ///         1. 已支付成功，但未上传支付成功
    ///         2. 已上传支付成功，但未确认IAP支付成功
    ///         3. 已确认IAP支付成功，未发货
    ///         4. 已发货，未上传发货结果，上传支付成功之后的各个环节可能发生异常，已经使用了已购买的物品
    /// </summary>
    public class PayModule : ModuleBase
    {
        #region Fields

        /// <summary>
        /// Re-entrance guard shared by PurchaseInternal and RestorePurchaseInternal. While it is
        /// true, either method returns PurchaseProcessing at once instead of starting, and each
        /// resets it in a finally block.
        /// </summary>
        private bool _purchasing;

        /// <summary>
        /// Orders keyed by game-server order id. PurchaseInternal adds each new order before
        /// paying, and CombineIAPAndRemoteOrders adds recovered ones. Entries are updated in place
        /// as their state advances and are removed only by ClearLocalOrders.
        /// </summary>
        private readonly OrderContextTable _localOrders = new OrderContextTable();

        /// <summary>
        /// Built in OnActivate and cleared in OnDeactivate; ShipOrder picks the processor that
        /// matches the order's shop type.
        /// </summary>
        private Dictionary<EmShopType, PaidOrderShippingProcessor>
            _shippingProcessors; // key: EmShopType, value: shipping processor

        /// <summary>
        /// Replaced from the login response and updated by UploadActionRecordsImmediately, so
        /// shipped orders appear here before the server sends a new list.
        /// </summary>
        private List<PayedGift> _paidGifts = new List<PayedGift>();

        /// <summary>
        /// Resolved in OnActivate; used only to record non-test purchases after a successful
        /// upload.
        /// </summary>
        private EventLogModule _eventLogModule;

        /// <summary>
        /// Zero unless SetTestCase changed it. Zero matches no TestCase member, so Testing returns
        /// false for every step.
        /// </summary>
        private TestCase _testCase;

        #endregion Fields

        /// <summary>
        ///     购买内购商品
        /// </summary>
        /// <param name="shopType">shop type</param>
        /// <param name="giftId">gift id</param>
        /// <param name="extraData">额外数据</param>
        public async UniTask<bool> Purchase(EmShopType shopType, int giftId, ShippingExtraData extraData)
        {
            // PurchaseInternal returns an error code with a message; None means every step from
            // order creation to uploading the delivery record succeeded.
            var (errorCode, errorMsg) = await PurchaseInternal(shopType, giftId, extraData);
            if (errorCode == PayErrorDef.None)
            {
                return true;
            }

            // Failures are reported to the player here, so callers only need the boolean.
            await ShowMessageBox(errorMsg);
            return false;
        }

        public IReadOnlyCollection<PayedGift> GetPaidGift() => _paidGifts;

        public Product GetProductInfo(int payId)
        {
            // Maps the pay id to a store product id through the PayConf table; a missing row
            // yields null.
            var record =
                Singleton<GameApp>.Instance().GetConfigReader().GetRecord<PayConf_Pay_Record>(
                    "PayId", payId);
            if (record == null)
            {
                return null;
            }

            var productId = record.ProductId;
            // Linear search over all store products for a matching definition id; null when no
            // product matches.
            var allProducts = Singleton<GameApp>.Instance().GetIAPController().GetAllProducts();
            foreach (var product in allProducts)
            {
                if (product.definition.id == productId)
                {
                    return product;
                }
            }

            return null;
        }

        protected override void OnActivate()
        {
            base.OnActivate();
            _eventLogModule = GetModule<EventLogModule>();
            // Processors are built here, so ShipOrder finds none before activation or after
            // deactivation.
            CreateAllShippingProcessors();
        }

        protected override void OnDeactivate()
        {
            DestroyAllShippingProcessors();
            base.OnDeactivate();
        }

        private void CreateAllShippingProcessors()
        {
            _shippingProcessors = new Dictionary<EmShopType, PaidOrderShippingProcessor>();
            // Each listed type is instantiated through its parameterless constructor; a type that
            // is not a PaidOrderShippingProcessor is logged and skipped.
            foreach (var type in PayDef.ShippingProcessors)
            {
                var instance = Activator.CreateInstance(type) as PaidOrderShippingProcessor;
                if (instance == null)
                {
                    LogError("Create PaidOrderShippingProcessor instance failed, type: {0}", type.FullName);
                    continue;
                }

                // Each processor is handed the module's destroy token when it is created.
                instance.Create(GetDestroyToken());
                // Dictionary.Add throws if two processor types report the same shop type, so each
                // shop type may have only one processor.
                _shippingProcessors.Add(instance.GetShopType(), instance);
            }
        }

        private void DestroyAllShippingProcessors()
        {
            // Covers deactivation without a prior activation, when the dictionary was never built.
            if (_shippingProcessors == null)
            {
                return;
            }

            foreach (var kvp in _shippingProcessors)
            {
                kvp.Value.Destroy();
            }

            _shippingProcessors.Clear();
        }

        [Event(EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            // Only login events that carry an S2C_Login payload are handled.
            if (e.GetContext() is not S2C_Login s2CLogin)
            {
                return;
            }

            // A null gift list keeps the previous _paidGifts contents.
            if (s2CLogin.PayedGifts != null)
            {
                _paidGifts = s2CLogin.PayedGifts.ToList();
            }

            // Runs in the background; the login handler does not wait for recovery to finish.
            RestoreTransactionAsync(s2CLogin).Forget();
        }

        [Event(EventIdDef.AfterEnterScene)]
        public void OnEnterScene(IEvent e)
        {
            // Replays recovered orders on every scene entry, because whether an order may ship
            // depends on the current scene id.
            RestorePurchasedProducts();
        }

        private async UniTaskVoid RestoreTransactionAsync(S2C_Login loginData)
        {
            // The merge starts only after the store restore has reported done or was skipped.
            await RestoreTransaction();
            await CombineIAPAndRemoteOrders(loginData);
        }

        /// <summary>
        ///     恢复支付流程
        /// </summary>
        private async UniTask RestoreTransaction()
        {
            Log(nameof(RestoreTransaction));
            var iapCtrl = Singleton<GameApp>.Instance().GetIAPController();
            // Without an initialised IAP controller the restore is skipped and the method returns
            // at once; the merge step still runs afterwards.
            if (!iapCtrl.IsInitialized())
            {
                LogWarning("Restore canceled, IAP Controller has not initialized.");
                return;
            }

            iapCtrl.Restore();
            // Polls once per Update frame until the controller reports the restore done; the
            // module's destroy token cancels the wait.
            while (!iapCtrl.IsRestoreDone())
            {
                await UniTask.DelayFrame(1, PlayerLoopTiming.Update, GetDestroyToken());
            }
        }

        private IPurchaseReceipt ParsePurchaseReceipt(IAPPurchaseData purchaseData)
        {
            // The receipt is unwrapped in three layers: the outer IAP receipt JSON, its Payload
            // string, and the json field inside that payload. An empty or unparsable layer logs a
            // warning and yields null.
            var receipt = purchaseData.Receipt;
            if (string.IsNullOrEmpty(receipt))
            {
                LogWarning("Receipt data empty: {0}", purchaseData.Product.definition.id);
                return null;
            }

            var iapReceipt = IAPReceipt.FromJson(receipt);
            if (iapReceipt == null)
            {
                LogWarning("Parse receipt failed: {0}", receipt);
                return null;
            }

            if (string.IsNullOrEmpty(iapReceipt.Payload))
            {
                LogWarning("Receipt payload empty: {0}", receipt);
                return null;
            }

            var iapReceiptPayload = IAPReceiptPayload.FromJson(iapReceipt.Payload);
            if (iapReceiptPayload == null)
            {
                LogWarning("Parse receipt payload failed: {0}", iapReceipt.Payload);
                return null;
            }

            if (string.IsNullOrEmpty(iapReceiptPayload.json))
            {
                LogWarning("Payload json data empty, receipt: {0}", receipt);
                return null;
            }

            // Only Google Play receipts are parsed into a typed object; App Store, sqrush and any
            // other platform return null here.
            var payPlatform = PayUtils.GetPayPlatformId();
            switch (payPlatform)
            {
                case "googleplay":
                    {
                        var googleReceipt = GooglePlayReceiptEx.FromJson(iapReceiptPayload.json);
                        if (googleReceipt != null)
                        {
                            return googleReceipt;
                        }
                        LogWarning("Parse google receipt failed: {0}", iapReceiptPayload.json);
                        break;
                    }
                case "appstore":
                    {
                        break;
                    }
                case "sqrush":
                    {
                        break;
                    }
                default:
                    break;
            }

            return null;
        }

        private string GetGameServerOrderIdFromIAPPurchaseData(IAPPurchaseData purchaseData)
        {
            // Returns the game-server order id attached to the store purchase, or an empty string
            // when none can be found.
            var orderId = string.Empty;
            var payPlatform = PayUtils.GetPayPlatformId();
            switch (payPlatform)
            {
                case "googleplay":
                    {
                        // On Google Play the order id is read from the account-id field of the
                        // parsed receipt; an unparsable receipt or an empty field gives an empty
                        // id.
                        if (ParsePurchaseReceipt(purchaseData) is GooglePlayReceiptEx googlePlayReceipt)
                        {
                            orderId = googlePlayReceipt.obfuscatedAccountId;
                            if (!string.IsNullOrEmpty(orderId))
                            {
                                return orderId;
                            }
                            LogWarning("ObfuscatedAccountId empty: {0}", googlePlayReceipt.obfuscatedAccountId);
                        }
                        break;
                    }
                case "appstore":
                    {
                        // On the App Store the order id comes from the controller's
                        // transaction-to-order map, which PayOrder fills with AddPurchaseData and
                        // UploadPaidOrder clears with RemovePurchaseData.
                        Singleton<GameApp>.Instance()
                            .GetIAPController()
                            .TryGetPurchaseData(purchaseData.Product.transactionID, out orderId);
                        return orderId;
                    }
                // Other platforms give no order id, so CombineIAPAndRemoteOrders treats their
                // pending purchases as unmatched.
                default:
                    return orderId;
            }

            return orderId;
        }

        private bool IsOrderAcknowledgedInIAP(IAPPurchaseData purchaseData)
        {
            // Google Play reads the receipt's acknowledged flag, App Store always reports false,
            // and sqrush, any other platform and an unparsable Google receipt all report true.
            var payPlatform = PayUtils.GetPayPlatformId();
            switch (payPlatform)
            {
                case "googleplay":
                    {
                        if (ParsePurchaseReceipt(purchaseData) is GooglePlayReceiptEx googlePlayReceipt)
                        {
                            return googlePlayReceipt.acknowledged;
                        }
                        break;
                    }
                case "appstore":
                    return false;
                case "sqrush":
                    return true;
            }

            return true;
        }

        private bool IsOrderCurrentUsers(string orderId)
        {
            if (string.IsNullOrEmpty(orderId))
            {
                return false;
            }

            // The part before the first underscore is compared with the player's UID; for example
            // "123_abc" yields "123", and an id with no underscore is compared whole.
            var splitIds = orderId.Split('_');
            if (splitIds.Length < 1)
            {
                return false;
            }

            var uid = splitIds[0];
            return uid == GetModule<Player.PlayerModule>().UID;
        }

        private void LogPendingPurchases(List<IAPPurchaseData> pendingPurchases)
        {
            // The diagnostic dump is written only when the game config's release value is not
            // above zero.
            if (Singleton<GameApp>.Instance().GetGameConfig().release > 0)
            {
                return;
            }

            if (pendingPurchases == null)
            {
                Log("Pending Purchases is null");
                return;
            }

            var builder = new StringBuilder();
            foreach (var purchaseData in pendingPurchases)
            {
                var productId = purchaseData.Product.definition.id;
                var orderId = GetGameServerOrderIdFromIAPPurchaseData(purchaseData);
                var orderCurrentUsers = IsOrderCurrentUsers(orderId);
                var acknowledged = IsOrderAcknowledgedInIAP(purchaseData);
                builder.AppendLine(string.Format("PurchaseData {0}, {1}, {2}, {3}", productId, orderId,
                    orderCurrentUsers, acknowledged));
            }

            Log($"Pending Purchases: Count: {pendingPurchases.Count}, {builder.ToString()}");
        }

        /// <summary>
        /// 汇总本地和服务器上的漏单信息
        /// </summary>
        private UniTask CombineIAPAndRemoteOrders(S2C_Login loginData)
        {
            // True when the server's paid-gift list already holds this order id marked as shipped.
            bool HasShippedInServer(string orderId)
            {
                return loginData.PayedGifts.Any(z => z.OrderId == orderId && z.Shipped);
            }

            Log(nameof(CombineIAPAndRemoteOrders));
            var iapCtrl = Singleton<GameApp>.Instance().GetIAPController();
            var pendingPurchases = iapCtrl.GetPendingPurchases();
            LogPendingPurchases(pendingPurchases);
            // First pass: each pending store purchase either becomes a local order, is confirmed
            // again because the server already shipped it, is skipped as another user's order, or
            // is force-confirmed when it has no server order id.
            foreach (var purchaseData in pendingPurchases)
            {
                var productId = purchaseData.Product.definition.id;
                var orderId = GetGameServerOrderIdFromIAPPurchaseData(purchaseData);
                // A purchase without a recoverable server order id falls through to the forced
                // confirmation below.
                if (!string.IsNullOrEmpty(orderId))
                {
                    if (!IsOrderCurrentUsers(orderId))
                    {
                        LogWarning("Detect paid order from IAP but not current users, skip: {0}", orderId);
                        continue;
                    }

                    // A store purchase starts as Paid, meaning its payment still has to be
                    // uploaded. If the store already acknowledged it, it is promoted to
                    // PaidAndUploadedAndConfirmed, so restore skips upload and confirmation and
                    // goes straight to shipping.
                    var orderContext = new OrderContext()
                    {
                        OrderId = orderId,
                        Receipt = purchaseData.Receipt,
                        TransactionID = purchaseData.Product.transactionID,
                        ProductId = productId,
                        State = OrderState.Paid
                    };

                    if (IsOrderAcknowledgedInIAP(purchaseData))
                    {
                        orderContext.State = OrderState.PaidAndUploadedAndConfirmed;
                    }

                    // Already shipped on the server: only the store confirmation is repeated, and
                    // the order is kept out of the table so it cannot ship twice.
                    if (HasShippedInServer(orderId))
                    {
                        Log("Acknowledged order found, productId: {0}, orderId: {1}, confirm pending again.",
                            productId,
                            orderId);
                        iapCtrl.ConfirmPendingPurchase(productId);
                        continue;
                    }

                    // Replaces any existing entry with the same order id.
                    _localOrders[orderId] = orderContext;
                    continue;
                }
                
                // 上传验证但找不到订单信息的情况
                Log("Acknowledged order found, productId: {0}, but not server orderId: {1}, force confirm pending.",
                    productId,
                    orderId);
                // Confirmed without shipping, since no server order can be matched to this
                // purchase.
                iapCtrl.ConfirmPendingPurchase(productId);
            }

            // 漏单汇总，将服务器上的已支付订单加入到已支付列表里
            foreach (var payedGift in loginData.PayedGifts)
            {
                // Second pass over the server list: gifts already shipped need nothing.
                if (payedGift.Shipped)
                {
                    continue;
                }

                // A paid but unshipped server order with no store record is added with placeholder
                // receipt and transaction strings and state PaidAndUploadedAndConfirmed, so
                // restore only ships it and uploads the record.
                if (!_localOrders.ContainsKey(payedGift.OrderId))
                {
                    _localOrders[payedGift.OrderId] = new OrderContext()
                    {
                        OrderId = payedGift.OrderId,
                        Receipt = "FROM_GAME_SERVER_BUT_NO_IAP_RECORD",
                        TransactionID = "FROM_GAME_SERVER_BUT_NO_IAP_RECORD",
                        State = OrderState.PaidAndUploadedAndConfirmed
                    };
                }

                // Shop type and gift id always come from the server, also for entries built from
                // store data in the first pass, which carry neither; IsOrderReadyToRestore and
                // ShipOrder depend on both.
                var existedPayedGift = _localOrders[payedGift.OrderId];
                existedPayedGift.ShopType = (EmShopType)payedGift.ShopType;
                existedPayedGift.GiftId = payedGift.GiftId;
            }

            // All the work above is synchronous; the UniTask return lets RestoreTransactionAsync
            // await it.
            return UniTask.CompletedTask;
        }

        private void RestorePurchasedProducts()
        {
            RestorePurchasedProductsAsync().Forget();
        }

        private void LogLocalOrders()
        {
            // Same release check as LogPendingPurchases.
            if (Singleton<GameApp>.Instance().GetGameConfig().release > 0)
            {
                return;
            }

            var builder = new StringBuilder();
            foreach (var order in _localOrders)
            {
                var orderId = order.Key;
                var orderContext = order.Value;
                builder.AppendLine(string.Format("Order {0}, {1}, {2} State:{3}", orderId, orderContext.ProductId,
                    orderContext.GiftId, orderContext.State));
            }

            Log($"Local Orders: {builder.ToString()}");
        }

        private async UniTaskVoid RestorePurchasedProductsAsync()
        {
            if (_localOrders == null)
            {
                LogWarning("Local Orders is null");
                return;
            }

            LogLocalOrders();

            // Orders are replayed one at a time, each restore awaiting its network steps before
            // the next starts. While a restore runs, Purchase is rejected with PurchaseProcessing.
            foreach (var orderPair in _localOrders)
            {
                var order = orderPair.Value;
                // Only Paid, PaidAndUploaded and PaidAndUploadedAndConfirmed are acted on; Unpaid,
                // Shipped and ShippedAndUploaded orders stay in the table untouched.
                switch (order.State)
                {
                    // IAP 还没确认，先上传支付成功
                    case OrderState.Paid:
                        {
                            // Paid orders skip the scene check, and RestorePurchaseInternal
                            // carries them all the way through shipping.
                            var (errorCode, errorMsg) = await RestorePurchaseInternal(order);
                            if (errorCode != PayErrorDef.None)
                            {
                                LogError("Order restore failed: {0}, msg: {1}", order.OrderId, errorMsg);
                            }

                            continue;
                        }
                    case OrderState.PaidAndUploaded:
                    case OrderState.PaidAndUploadedAndConfirmed:
                        {
                            // 当前场景可以产生订单的恢复，其他业务场景需要延迟执行
                            if (IsOrderReadyToRestore(order))
                            {
                                var (errorCode, errorMsg) = await RestorePurchaseInternal(order);
                                if (errorCode != PayErrorDef.None)
                                {
                                    LogError("Order restore failed: {0}, msg: {1}", order.OrderId, errorMsg);
                                }
                            }

                            continue;
                        }
                }
            }
        }

        private bool IsOrderReadyToRestore(OrderContext order)
        {
            // Delegates to PayUtils with the order's shop type, gift id and the current scene id.
            var app = Singleton<GameApp>.Instance();
            var sceneId = GetModule<SceneModule>().CurrentSceneId;
            return PayUtils.CanOrderProcessInScene(app, order.ShopType, order.GiftId, sceneId);
        }

        /// <summary>恢复单个Order的流程</summary>
        private async UniTask<(PayErrorDef, string)> RestorePurchaseInternal(OrderContext orderContext)
        {
            // Returns PurchaseProcessing without touching the order when a purchase or another
            // restore holds the flag.
            if (_purchasing)
            {
                return PayUtils.GetErrorTuple(PayErrorDef.PurchaseProcessing);
            }

            _purchasing = true;

            Log("Restoring purchase, orderId: {0}", orderContext.OrderId);
            var errorCode = PayErrorDef.None;
            var errorMsg = string.Empty;

            try
            {
                // Steps chain on the numeric order of OrderState, with each check reading the
                // state the previous step just set. Example: a Paid order uploads and becomes
                // PaidAndUploaded (2), so 2 <= 2 runs the confirmation; it becomes 3, and 3 <= 3
                // ships it. An Unpaid order does nothing and is still logged as succeeded.
                if (orderContext.State > OrderState.Unpaid)
                {
                    if (orderContext.State == OrderState.Paid)
                    {
                        (errorCode, errorMsg) = await UploadPaidOrder(orderContext);
                    }

                    // Any failure stops the chain and leaves the order at the last state it
                    // reached, so the next restore resumes from there.
                    if (errorCode == PayErrorDef.None && orderContext.State <= OrderState.PaidAndUploaded)
                    {
                        (errorCode, errorMsg) = ConfirmPendingPurchase(orderContext);
                    }

                    if (errorCode == PayErrorDef.None && orderContext.State <= OrderState.PaidAndUploadedAndConfirmed)
                    {
                        IPlayerActionRecord actionRecord;
                        ((errorCode, errorMsg), actionRecord) = ShipOrder(orderContext, ShippingExtraData.Default);
                        if (errorCode == PayErrorDef.None)
                        {
                            (errorCode, errorMsg) = await UploadActionRecordsImmediately(orderContext, actionRecord);
                        }
                    }
                }
            }
            finally
            {
                // Released even if a step throws, so later purchases and restores are not blocked.
                _purchasing = false;
            }

            var resultText = errorCode == PayErrorDef.None ? "Restore purchase succeed, orderId: {0}" :
                "Restore purchase failed, orderId: {0}";
            Log(resultText, orderContext.OrderId);

            return (errorCode, errorMsg);
        }

        /// <summary>
        ///     购买流程：创建订单->支付->上传支付成功->确认IAP支付成功->发货->上传发货结果
        /// </summary>
        /// <returns>错误码与错误信息</returns>
        private async UniTask<(PayErrorDef, string)> PurchaseInternal(EmShopType shopType, int giftId,
            ShippingExtraData extraData)
        {
            // Rejects a second purchase while any purchase or restore is running.
            if (_purchasing)
            {
                LogError("Cannot create another order before previous finished.");
                return PayUtils.GetErrorTuple(PayErrorDef.PurchaseProcessing);
            }

            _purchasing = true;

            var context = HotfixAppSingleton.Instance();
            // The waiting panel shown here is hidden again in the finally block.
            context.GetUIManager().ShowWaitingPanel();

            // Waits for in-flight network traffic to finish, then pauses player sync uploads for
            // the whole flow; the finally block resumes them.
            await context.GetNetworkManager().WaitForCommunicationComplete(GetDestroyToken());

            GetModule<PlayerSyncModule>().PauseUpload();

            try
            {
                var data = new C2S_PayBuy()
                {
                    ShopType = (int)shopType,
                    GoodsId = giftId
                };
                // Fills the remaining C2S_PayBuy fields from the app before the create-order
                // request.
                PayUtils.FulfillPayContext(Singleton<GameApp>.Instance(), data);

                var (createResult, orderId) = await RequestCreateOrder(data);
                var (errorCode, errorMsg) = createResult;
                if (errorCode != PayErrorDef.None)
                {
                    // No order exists yet, so nothing is stored locally.
                    return (errorCode, errorMsg);
                }

                var orderContext = new OrderContext()
                {
                    PayId = PayUtils.GetPayId(data),
                    ProductId = PayUtils.GetProductId(data, Singleton<GameApp>.Instance()),
                    ShopType = shopType,
                    GiftId = giftId,
                    OrderId = orderId,
                    State = OrderState.Unpaid
                };
                // Stored before payment, so restore can still find the order if a later step
                // fails.
                _localOrders[orderId] = orderContext;

                (errorCode, errorMsg) = await PayOrder(orderContext);
                // Payment moves the order to Paid and records its transaction id and receipt; a
                // failure or cancellation leaves it Unpaid, which restore ignores.
                if (errorCode != PayErrorDef.None)
                {
                    return (errorCode, errorMsg);
                }

                (errorCode, errorMsg) = await UploadPaidOrder(orderContext);
                // Returns with the order still Paid if the server rejects the payment or sends bad
                // data; network errors are retried inside UploadPaidOrder instead.
                if (errorCode != PayErrorDef.None)
                {
                    return (errorCode, errorMsg);
                }

                (errorCode, errorMsg) = ConfirmPendingPurchase(orderContext);
                // A failed confirmation leaves the order PaidAndUploaded for a later restore.
                if (errorCode != PayErrorDef.None)
                {
                    return (errorCode, errorMsg);
                }

                IPlayerActionRecord actionRecord;
                ((errorCode, errorMsg), actionRecord) = ShipOrder(orderContext, extraData);
                // The caller's extra data reaches the processor only on this path.
                if (errorCode != PayErrorDef.None)
                {
                    return (errorCode, errorMsg);
                }

                (errorCode, errorMsg) = await UploadActionRecordsImmediately(orderContext, actionRecord);
                // Success here means the order reached ShippedAndUploaded.
                return (errorCode, errorMsg);
            }
            finally
            {
                // Runs on every exit from the try block, including the early returns above.
                _purchasing = false;

                GetModule<PlayerSyncModule>().ResumeUpload();
                HotfixAppSingleton.Instance()?.GetUIManager()?.HideWaitingPanel();
            }
        }

        /// <summary>
        ///     1. 请求创建订单
        /// </summary>
        private async UniTask<((PayErrorDef, string), string)> RequestCreateOrder(C2S_PayBuy data)
        {
            // Every failure below returns this same CreateOrderFailed tuple with an empty order
            // id.
            var error = (PayUtils.GetErrorTuple(PayErrorDef.CreateOrderFailed), string.Empty);
            if (Testing(TestCase.CreateOrderFailed))
            {
                Log("Simulate create order failed..");
                return error;
            }

            var response = await SendHttpRequest<C2S_PayBuy, S2C_PayBuy>(ID.PayBuy, data);
            if (!response.NetworkOk)
            {
                LogWarning("Create order failed, network error: {0}", data.ToString());
                return error;
            }

            if (!response.Ok)
            {
                LogError("Create order failed: {0}, {1}", response.RespRet, data.ToString());
                return error;
            }

            if (response.Data is not S2C_PayBuy returnData)
            {
                LogError("Cast data to 'S2C_PayBuy' failed.");
                return error;
            }

            // An empty order id counts as failure, because the order table is keyed by it.
            if (string.IsNullOrEmpty(returnData.OrderId))
            {
                Log("OrderId from server response is empty.");
                return error;
            }

            Log("Create order succeed, orderId: {0}", returnData.OrderId);
            return ((PayErrorDef.None, string.Empty), returnData.OrderId);
        }

        /// <summary>
        ///     2. 通过IAP支付订单
        /// </summary>
        private async UniTask<(PayErrorDef, string)> PayOrder(OrderContext orderContext)
        {
            var record =
                Singleton<GameApp>.Instance()
                    .GetConfigReader()
                    .GetRecord<PayConf_Pay_Record>("PayId", orderContext.PayId);
            // The pay id resolved when the order was created must still have a config row.
            if (record == null)
            {
                return PayUtils.GetErrorTuple(PayErrorDef.PayConfigNotFound);
            }

            var (isValid, error) = PayUtils.ValidatePlatform(PayUtils.GetPayPlatformId());
            if (!isValid)
            {
                LogError(error);
                return PayUtils.GetErrorTuple(PayErrorDef.PayPlatformSettingError);
            }

            var iapCtrl = Singleton<GameApp>.Instance().GetIAPController();
            // Starts the store purchase with the order id attached; a synchronous IAP error aborts
            // before any waiting.
            var error1 = iapCtrl.Purchase(record.ProductId, orderContext.OrderId);
            if (error1 != IAPError.None)
            {
                return PayUtils.GetErrorTuple(error1);
            }

            // Polls every frame until the store reports the purchase done; the module's destroy
            // token cancels the wait.
            while (true)
            {
                if (iapCtrl.IsPurchaseDone())
                {
                    break;
                }

                await UniTask.NextFrame(GetDestroyToken());
            }

            var result = iapCtrl.GetLastPurchaseResult();
            // Store errors and cancellations arrive here and are passed on with the store's own
            // error and reason.
            if (!result.Completed)
            {
                LogWarning("Purchase failed, error: {0}", result.FailureReason);
                return PayUtils.GetErrorTuple(result.FailureError, result.FailureReason);
            }

            // The transaction-to-order mapping is recorded before the remaining steps, so an App
            // Store purchase can be matched to its order on a later login even if this flow stops
            // now.
            iapCtrl.AddPurchaseData(orderContext.OrderId, result.TransactionID);

            if (Testing(TestCase.PaidSucceedButNoRespondFromSDK))
            {
                Log("Simulate not respond from sdk after paid..");
                return (PayErrorDef.Unknown, "Simulate not respond from sdk after paid");
            }

            // Only from here is the order Paid with a receipt, which UploadPaidOrder sends to the
            // server.
            orderContext.State = OrderState.Paid;
            orderContext.TransactionID = result.TransactionID;
            orderContext.Receipt = result.Receipt;
            Log("Purchase succeed, orderId: {0}, transactionId: {1}, receipt: {2}", orderContext.OrderId,
                orderContext.TransactionID,
                result.Receipt);

            return (PayErrorDef.None, string.Empty);
        }

        /// <summary>
        ///     3. 上传支付成功
        /// </summary>
        private async UniTask<(PayErrorDef, string)> UploadPaidOrder(OrderContext orderContext)
        {
            var appId = Singleton<GameApp>.Instance().GetGameConfig().appId;
            var payPlatform = PayUtils.GetPayPlatformId();

            var data = new C2S_PayPayed
            {
                Pt = payPlatform,
                AppId = appId
            };
            // PayUtils adds the order's details to the request for the current platform.
            PayUtils.FulfillOrderData(Singleton<GameApp>.Instance(), data, orderContext, payPlatform);

            Response response;
            // Network failures retry without limit. Each failed attempt shows a message box the
            // player must close, then waits one second, and only a reachable server ends the loop.
            while (true)
            {
                response = await SendHttpRequest<C2S_PayPayed, S2C_PayPayed>(ID.PayPayed, data);
                if (Testing(TestCase.UploadPaidResultError))
                {
                    response = Response.From(false, false, null, 0, "");
                    Log("Simulate upload paid result failed..");
                }

                if (response.NetworkOk)
                {
                    break;
                }

                LogWarning("Upload paid order failed, network error, data: {0}", data.ToString());

                // The waiting panel is hidden while the message box is up and shown again before
                // the retry.
                HotfixAppSingleton.Instance().GetUIManager().HideWaitingPanel();
                await ShowMessageBox(LocalizationUtils.GetLocalizedText("ID_PURCHASE_NETWORK_ERROR"));
                HotfixAppSingleton.Instance().GetUIManager().ShowWaitingPanel();

                await UniTask.Delay(1000, false, PlayerLoopTiming.Update, GetDestroyToken());
            }

            // A server-side rejection is not retried, and the order stays Paid.
            if (!response.Ok)
            {
                LogError("Upload paid order failed, data: {0}", data.ToString());
                return PayUtils.GetErrorTuple(PayErrorDef.UploadOrderPaidFailed);
            }

            if (response.Data is not S2C_PayPayed returnData)
            {
                LogError("RespondData != S2C_PayPayed, orderId: {0}", orderContext.OrderId);
                return PayUtils.GetErrorTuple(PayErrorDef.ServerDataError);
            }

            var app = Singleton<GameApp>.Instance();
            // The server's shop type and goods id replace the local values, and pay id and product
            // id are recomputed from them; this is how orders recovered from store data alone get
            // their shop type and gift id.
            orderContext.ShopType = (EmShopType)returnData.ShopType;
            orderContext.GiftId = returnData.GoodsId;
            orderContext.PayId = PayUtils.GetPayId(app, (EmShopType)returnData.ShopType, returnData.GoodsId);
            orderContext.ProductId = PayUtils.GetProductId(app, orderContext.PayId);
            // The Purchase event is dispatched while the order is still Paid.
            app.GetEventDispatcher().DispatchEvent(EventIdDef.Purchase, orderContext);

            // Test payments reported by the server are not sent to the event log.
            if (!returnData.IsTest)
            {
                _eventLogModule.LogPurchase(orderContext.PayId, orderContext.OrderId, orderContext.TransactionID, orderContext.ProductId);
            }

            orderContext.State = OrderState.PaidAndUploaded;
            // The transaction mapping added in PayOrder is removed once the server holds the
            // payment.
            Singleton<GameApp>.Instance().GetIAPController().RemovePurchaseData(orderContext.TransactionID);
            Log("Upload paid order succeed, orderId: {0}, transactionId: {1}", orderContext.OrderId,
                orderContext.TransactionID);
            return (PayErrorDef.None, string.Empty);
        }

        /// <summary>
        ///     3.1 确认从支付SDK购买的商品成功。
        /// </summary>
        private (PayErrorDef, string) ConfirmPendingPurchase(OrderContext orderContext)
        {
            if (Testing(TestCase.ConfirmPendingFailed))
            {
                Log("Simulate confirm pending purchase failed..");
                return (PayErrorDef.Unknown, "Simulate confirm pending purchase failure");
            }

            // Confirmation is by product id, not by transaction id.
            var error = Singleton<GameApp>.Instance().GetIAPController().ConfirmPendingPurchase(orderContext.ProductId);
            if (error != IAPError.None)
            {
                return PayUtils.GetErrorTuple(error);
            }

            // Only a successful confirmation advances the order; an error keeps it
            // PaidAndUploaded.
            orderContext.State = OrderState.PaidAndUploadedAndConfirmed;

            Log("Confirm pending purchase succeed, orderId: {0}, transactionId: {1}, productId: {2}",
                orderContext.OrderId,
                orderContext.TransactionID, orderContext.ProductId);

            return (PayErrorDef.None, string.Empty);
        }

        /// <summary>
        ///     4. 发货
        /// </summary>
        private ((PayErrorDef, string), IPlayerActionRecord) ShipOrder(OrderContext orderContext,
            ShippingExtraData userData)
        {
            if (Testing(TestCase.ShipFailed))
            {
                Log("Simulate ship failed..");
                return (PayUtils.GetErrorTuple(PayErrorDef.ShipFailed), null);
            }

            // An order whose shop type has no registered processor cannot ship.
            if (!_shippingProcessors.TryGetValue(orderContext.ShopType, out var processor))
            {
                LogError("Ship failed, no processor registered, shopType: {0}", orderContext.ShopType);
                return (PayUtils.GetErrorTuple(PayErrorDef.ShipFailed), null);
            }

            try
            {
                // The processor grants the gift and returns an action record through the out
                // parameter.
                if (!processor.Process(orderContext.GiftId, userData, out var record))
                {
                    LogError("Ship order failed, orderId: {0}, shopType: {1}, giftId: {2}", orderContext.OrderId,
                        orderContext.ShopType, orderContext.GiftId);
                    return (PayUtils.GetErrorTuple(PayErrorDef.ShipFailed), null);
                }

                // The record carries the order id, so the uploaded action can be matched to this
                // order.
                record!.OrderId = orderContext.OrderId;
                orderContext.State = OrderState.Shipped;
                Log("Ship order succeed, orderId: {0}, shopType: {1}, giftId: {2}", orderContext.OrderId,
                    orderContext.ShopType, orderContext.GiftId);
                return ((PayErrorDef.None, string.Empty), record);
            }
            catch (Exception e)
            {
                LogError("Exception occurred during shipping: {0}", e);
                return (PayUtils.GetErrorTuple(PayErrorDef.ShipFailed), null);
            }
        }

        /// <summary>
        ///     5. 上传发货结果
        /// </summary>
        private async UniTask<(PayErrorDef, string)> UploadActionRecordsImmediately(OrderContext orderContext,
            IPlayerActionRecord actionRecord)
        {
            if (Testing(TestCase.UploadActionRecordsFailed))
            {
                Log("Simulate upload action records failed..");
                return PayUtils.GetErrorTuple(PayErrorDef.UploadOrderShippedFailed);
            }

            // 刷新支付状态为已发货
            if (_paidGifts.All(v => v.OrderId != orderContext.OrderId))
            {
                // 补齐服务器处理前的订单信息
                var payedGift = new PayedGift()
                {
                    ShopType = (int)orderContext.ShopType,
                    GiftId = orderContext.GiftId,
                    OrderId = orderContext.OrderId,
                    Shipped = true
                };
                _paidGifts.Add(payedGift);
            }
            else
            {
                var validGift = _paidGifts.First(v => v.OrderId == orderContext.OrderId);
                validGift.Shipped = true;
            }

            // The action record is queued with the report module and then pushed by an immediate
            // sync.
            GetModule<PlayerActionReportModule>().AddActionRecord(actionRecord);
            var success = await GetModule<PlayerSyncModule>().SyncImmediately();
            if (!success)
            {
                LogError("Upload action records failed, orderId: {0}", orderContext.OrderId);
                return PayUtils.GetErrorTuple(PayErrorDef.UploadOrderShippedFailed);
            }

            orderContext.State = OrderState.ShippedAndUploaded;
            Log("Upload action records succeed, orderId: {0}", orderContext.OrderId);

            return (PayErrorDef.None, string.Empty);
        }

        private static void LogError(string message, params object[] args)
        {
            // string.Format is applied only when arguments are given, so a message containing
            // braces, such as a logged receipt, is written as is when no arguments are passed.
            Singleton<GameApp>.Instance().GetIAPController().LogError(args?.Length > 0
                ? string.Format(message, args)
                : message);
        }

        private static void Log(string message, params object[] args)
        {
            Singleton<GameApp>.Instance().GetIAPController().Log(args?.Length > 0
                ? string.Format(message, args)
                : message);
        }
        
        private static void LogWarning(string message, params object[] args)
        {
            Singleton<GameApp>.Instance().GetIAPController().LogWarning(args?.Length > 0
                ? string.Format(message, args)
                : message);
        }

        #region Debug

        /// <summary>
        ///     Debug使用，清除本地订单，调试商品重复购买情况
        /// </summary>
        public void ClearLocalOrders()
        {
            // Confirms every pending store purchase without shipping it, then empties the order
            // table.
            var iapCtrl = Singleton<GameApp>.Instance().GetIAPController();
            var pendingPurchases = iapCtrl.GetPendingPurchases();
            foreach (var purchaseData in pendingPurchases)
            {
                iapCtrl.ConfirmPendingPurchase(purchaseData.Product.definition.id);
            }

            _localOrders.Clear();
        }

        /// <summary>
        /// With the Conditional attribute, calls to this method are removed unless DEBUG is defined
        /// where they are compiled, so _testCase keeps its default of zero in other builds.
        /// </summary>
        [Conditional("DEBUG")]
        public void SetTestCase(int value)
        {
            _testCase = (TestCase)value;
        }

        public int GetTestCase()
        {
            return (int)_testCase;
        }

        private bool Testing(TestCase step)
        {
            var lastDiamonds = GetModule<Player.PlayerModule>().Diamond;
            // True only when the selected test case matches this step; that step then simulates
            // its failure instead of doing the real work.
            return _testCase == step;
        }

        private bool IsEditorMode()
        {
            return Application.platform == RuntimePlatform.WindowsEditor ||
                   Application.platform == RuntimePlatform.OSXEditor;
        }

        /// <summary>
        /// Members start at one, so the default zero means no simulated failure.
        /// </summary>
        private enum TestCase
        {
            CreateOrderFailed = 1,
            PaidSucceedButNoRespondFromSDK = 2,
            UploadPaidResultError = 3,
            ConfirmPendingFailed = 4,
            ShipFailed = 5,
            UploadActionRecordsFailed = 6
        }

        #endregion
        
        /// <summary>
        /// Values are ordered along the purchase flow, and RestorePurchaseInternal compares them
        /// with &lt; and &lt;=, so any new state must keep that order.
        /// </summary>
        public enum OrderState
        {
            Unpaid = 0,
            Paid = 1,
            PaidAndUploaded = 2,
            PaidAndUploadedAndConfirmed = 3,
            Shipped = 4,
            ShippedAndUploaded = 5
        }

        /// <summary>
        /// One order's data, filled in step by step as the order advances through OrderState.
        /// </summary>
        [Serializable]
        public class OrderContext
        {
            [UnityEngine.SerializeField]
            public int PayId;

            [UnityEngine.SerializeField]
            public EmShopType ShopType;

            [UnityEngine.SerializeField]
            public int GiftId;

            [UnityEngine.SerializeField]
            public string ProductId;

            [UnityEngine.SerializeField]
            public string OrderId;

            [UnityEngine.SerializeField]
            public OrderState State;

            [UnityEngine.SerializeField]
            public string TransactionID;

            [UnityEngine.SerializeField]
            public string Receipt;
        }
        
        /// <summary>
        /// Ordered map from order id to OrderContext, kept as two parallel lists at matching
        /// indices because Unity's serializer does not handle Dictionary fields. Every lookup is a
        /// linear search over the keys.
        /// </summary>
        [Serializable]
        public class OrderContextTable : IEnumerable<KeyValuePair<string, OrderContext>>
        {
            [SerializeField]
            public List<string> _keys = new List<string>();

            [SerializeField]
            public List<OrderContext> _values = new List<OrderContext>();

            /// <summary>
            /// Getting a missing key throws KeyNotFoundException; setting replaces the value at the
            /// key's index or appends a new pair.
            /// </summary>
            public OrderContext this[string key]
            {
                get
                {
                    var index = _keys.IndexOf(key);
                    if (index < 0)
                    {
                        throw new KeyNotFoundException(key);
                    }

                    return _values[index];
                }
                set
                {
                    var index = _keys.IndexOf(key);
                    if (index >= 0)
                    {
                        _values[index] = value;
                    }
                    else
                    {
                        _keys.Add(key);
                        _values.Add(value);
                    }
                }
            }

            /// <summary>
            /// Yields pairs in insertion order.
            /// </summary>
            public IEnumerator<KeyValuePair<string, OrderContext>> GetEnumerator()
            {
                for (int i = 0; i < _keys.Count; i++)
                {
                    yield return new KeyValuePair<string, OrderContext>(_keys[i], _values[i]);
                }
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            public bool Validate()
            {
                // True when both lists have the same length, or when both are null.
                return _keys?.Count == _values?.Count;
            }

            public void ThrowIfValidationFailed()
            {
                if (!Validate())
                {
                    throw new Exception($"Order context validation failed, data: {JsonMapper.ToJson(this)}");
                }
            }

            public bool ContainsKey(string value)
            {
                // A null key list counts as not containing the key.
                return _keys?.IndexOf(value) >= 0;
            }

            public void Clear()
            {
                // Both lists are emptied together to keep their indices aligned.
                _keys?.Clear();
                _values?.Clear();
            }
        }
    }
}
