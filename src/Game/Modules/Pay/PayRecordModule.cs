/*
 * Keeps purchase counts in memory, keyed first by shop type and then by gift id. The login event
 * seeds the counts from the server's login reply. IncPurchasedCount adds one per purchase, and
 * GetPurchasedCount reads a count, giving 0 for any shop or gift not yet seen. FillRecords writes
 * the whole table back into a protobuf map.
 */
using System.Collections.Generic;
using Clientproto;
using Google.Protobuf.Collections;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Module;
using vFrame.Core.Events;

namespace Hotfix.Game.Modules.Pay
{
    public class PayRecordModule : ModuleBase
    {
        /// <summary>
        /// The outer key is the shop type; the inner map goes from gift id to the number of times
        /// bought.
        /// </summary>
        private readonly Dictionary<EmShopType, Dictionary<int, int>> _records = new Dictionary<EmShopType, Dictionary<int, int>>();

        [Event(global::Game.Constant.EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            // Any event whose context is not an S2C_Login is ignored, as is a login reply without
            // records.
            var msg = e.GetContext() as S2C_Login;
            if (msg == null)
                return;

            if (msg.Records == null)
                return;

            // Records are written by key, so a second login event carrying a gift already
            // held replaces its count.
            foreach (var record in msg.Records)
            {
                var shopType = (EmShopType) record.Key;
                if (!_records.ContainsKey(shopType))
                {
                    _records[shopType] = new Dictionary<int, int>();
                }

                var shopRecords = _records[shopType];
                foreach (var buy in record.Value.Buys)
                {
                    shopRecords[buy.Key] = buy.Value;
                }
            }
        }

        public int GetPurchasedCount(EmShopType shopType, int giftId)
        {
            if (!_records.TryGetValue(shopType, out var shopRecords))
            {
                return 0;
            }

            if (shopRecords.TryGetValue(giftId, out var buyNum))
            {
                return buyNum;
            }

            return 0;
        }

        public void IncPurchasedCount(EmShopType shopType, int giftId)
        {
            if (!_records.ContainsKey(shopType))
            {
                _records[shopType] = new Dictionary<int, int>();
            }

            var shopRecords = _records[shopType];
            if (!shopRecords.ContainsKey(giftId))
            {
                // A first purchase stores 1 and later ones add 1, so a gift bought three times
                // reads 3.
                shopRecords[giftId] = 1;
                return;
            }

            shopRecords[giftId] += 1;
        }

        public void FillRecords(MapField<int, PayRecord> dataRecords)
        {
            foreach (var shopRecord in _records)
            {
                var payRecord = new PayRecord();
                foreach (var giftRecord in shopRecord.Value)
                {
                    payRecord.Buys.Add(giftRecord.Key, giftRecord.Value);
                }

                // MapField.Add throws on a key that is already present, so dataRecords must not
                // already hold any of these shop types.
                dataRecords.Add((int) shopRecord.Key, payRecord);
            }
        }
    }
}
