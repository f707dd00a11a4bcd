/*
 * Ships a growth fund purchase. The gift id is looked up in the common gift pay table, and
 * ActivityModule is told to purchase the fund for that record's activity id. The returned record
 * carries only the gift id. An unknown gift id returns false with a null record.
 */
using Clientproto;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 13 成长基金</summary>
    public class POSPGrowFund : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeGrowGund;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_CommGift_Record>(nameof(PayConf_CommGift_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            var activityMoudle = GetModule<ActivityModule>();
            activityMoudle.PurchaseGrowFund(gift.ActId, 0);

            // No resource deltas or totals are recorded for this shop type, only the gift id.
            actionRecord = new PARGrowFundReceived {GiftId = giftId};

            return true;
        }
    }
}
