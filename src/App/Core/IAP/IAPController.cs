using System;
using System.Collections.Generic;
using System.IO;
using Game.Constant;
using Game.Core.Configs;
using Game.Utils;
using UnityEngine;
using UnityEngine.Purchasing;
using XlsxConvert.Auto.PayConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Game.Core.IAP
{
    /// <summary>
    /// The game's side of the store (Unity Purchasing): registers the products of the pay table,
    /// runs one purchase at a time, lists the purchases that are paid but not yet confirmed, and
    /// confirms them once the game has delivered. Every purchase goes through the store; what it
    /// answers is what the game gets.
    /// </summary>
    public class IAPController
    {
        private const string PurchaseDataKeyPrefix = "IAPPurchaseData_";
        private const string LogFileName = "iap.log";

        private bool _initialized;
        private bool _purchasing;
        private bool _purchaseDone;
        private bool _restoreDone;
        private IAPPurchaseResult _lastResult;

        /// <summary>
        /// Registers one consumable product per record of PayConf_Pay (its ProductId, priced at
        /// Money) with the store.
        /// </summary>
        public void Initialize(IConfigReader configReader)
        {
            configReader.TraverseAllRecord<PayConf_Pay_Record>(record =>
            {
                if (!string.IsNullOrEmpty(record.ProductId))
                {
                    StandInStore.AddProduct(record.ProductId, ProductType.Consumable, record.Money);
                }
            });
            _initialized = true;
            Log(string.Format("IAP initialized, {0} products", StandInStore.products.all.Length));
        }

        public bool IsInitialized()
        {
            return _initialized;
        }

        public Product[] GetAllProducts()
        {
            return StandInStore.products.all;
        }

        /// <summary>
        /// Starts buying the product; orderId (the game server's order) goes to the store with the
        /// purchase and comes back in its receipt. Poll IsPurchaseDone, then read
        /// GetLastPurchaseResult.
        /// </summary>
        public IAPError Purchase(string productId, string orderId)
        {
            if (!_initialized)
            {
                return IAPError.NotInitialized;
            }

            if (_purchasing)
            {
                return IAPError.PurchaseProcessing;
            }

            if (StandInStore.products.WithID(productId) == null)
            {
                LogError(string.Format("Purchase failed, no product: {0}", productId));
                return IAPError.NoProduct;
            }

            _purchasing = true;
            _purchaseDone = false;
            _lastResult = null;
            Log(string.Format("Purchase {0}, order {1}", productId, orderId));
            StandInStore.Purchase(productId, orderId, OnPurchased, OnPurchaseFailed);
            return IAPError.None;
        }

        public bool IsPurchaseDone()
        {
            return _purchaseDone;
        }

        public IAPPurchaseResult GetLastPurchaseResult()
        {
            return _lastResult;
        }

        /// <summary>
        /// Asks the store for the purchases it still holds; they are then listed by
        /// GetPendingPurchases.
        /// </summary>
        public void Restore()
        {
            Log(string.Format("Restore, {0} pending purchases", StandInStore.pendingPurchases.Length));
            _restoreDone = true;
        }

        public bool IsRestoreDone()
        {
            return _restoreDone;
        }

        public List<IAPPurchaseData> GetPendingPurchases()
        {
            var result = new List<IAPPurchaseData>();
            foreach (var product in StandInStore.pendingPurchases)
            {
                result.Add(new IAPPurchaseData(product));
            }

            return result;
        }

        /// <summary>
        /// Tells the store the game has the purchase of this product, so it stops being pending.
        /// </summary>
        public IAPError ConfirmPendingPurchase(string productId)
        {
            if (!_initialized)
            {
                return IAPError.NotInitialized;
            }

            if (StandInStore.products.WithID(productId) == null)
            {
                return IAPError.NoProduct;
            }

            foreach (var product in StandInStore.pendingPurchases)
            {
                if (product.definition.id == productId)
                {
                    StandInStore.ConfirmPendingPurchase(product);
                    Log(string.Format("Confirmed {0}, transaction {1}", productId, product.transactionID));
                }
            }

            return IAPError.None;
        }

        /// <summary>
        /// Remembers the game server's order of a store transaction, across restarts.
        /// </summary>
        public void AddPurchaseData(string orderId, string transactionId)
        {
            if (string.IsNullOrEmpty(transactionId))
            {
                return;
            }

            PlayerPrefs.SetString(PurchaseDataKeyPrefix + transactionId, orderId ?? string.Empty);
            PlayerPrefs.Save();
        }

        public bool TryGetPurchaseData(string transactionId, out string orderId)
        {
            orderId = string.Empty;
            if (string.IsNullOrEmpty(transactionId) || !PlayerPrefs.HasKey(PurchaseDataKeyPrefix + transactionId))
            {
                return false;
            }

            orderId = PlayerPrefs.GetString(PurchaseDataKeyPrefix + transactionId, string.Empty);
            return true;
        }

        public void RemovePurchaseData(string transactionId)
        {
            if (string.IsNullOrEmpty(transactionId))
            {
                return;
            }

            PlayerPrefs.DeleteKey(PurchaseDataKeyPrefix + transactionId);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The file the IAP log lines are kept in, for the debug window.
        /// </summary>
        public string GetLogFilePath()
        {
            return PathUtils.Combine(Application.persistentDataPath, "logs", LogFileName);
        }

        public void Log(string message)
        {
            Logger.Info(LogTagDef.IAP, "{0}", message);
            WriteLog("Info", message);
        }

        public void LogWarning(string message)
        {
            Logger.Warning(LogTagDef.IAP, "{0}", message);
            WriteLog("Warning", message);
        }

        public void LogError(string message)
        {
            Logger.Error(LogTagDef.IAP, "{0}", message);
            WriteLog("Error", message);
        }

        private void OnPurchased(Product product)
        {
            Log(string.Format("Paid {0}, transaction {1}", product.definition.id, product.transactionID));
            _lastResult = IAPPurchaseResult.Paid(product);
            _purchasing = false;
            _purchaseDone = true;
        }

        private void OnPurchaseFailed(Product product, PurchaseFailureReason reason)
        {
            LogWarning(string.Format("Purchase of {0} failed: {1}", product?.definition.id, reason));
            _lastResult = IAPPurchaseResult.Failed(reason);
            _purchasing = false;
            _purchaseDone = true;
        }

        private void WriteLog(string level, string message)
        {
            try
            {
                var path = GetLogFilePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.AppendAllText(path, string.Format("{0:yyyy-MM-dd HH:mm:ss} [{1}] {2}{3}", DateTime.Now, level,
                    message, Environment.NewLine));
            }
            catch (IOException)
            {
                // The log file is a debugging aid; the purchase goes on without it.
            }
        }
    }
}
