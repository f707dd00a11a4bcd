/*
 * Ships a no-ads purchase. The gift id is looked up in the no-ads pay table. Through PlayerModule,
 * the no-ads time is then extended by the record's Time, and the record's Diamond amount is added
 * to the player's diamonds. The action record holds the gift id and the resulting expiry time. An
 * unknown gift id returns false with a null record.
 */
using Clientproto;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 15 无广告</summary>
    public class POSPNoAdsShop : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeNoAds;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_NOADS_Record>(nameof(PayConf_NOADS_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            var playerModule = GetModule<PlayerModule>();
            playerModule.AddNoAdsTime(gift.Time);
            playerModule.AddPlayerResources(ResourceType.Diamond, gift.Diamond, 300, true);

            // ExpireTime is read after AddNoAdsTime, so it holds the expiry as extended by this
            // purchase.
            actionRecord = new PARNoAdsBuy {GiftId = giftId, ExpireTime = playerModule.NoAdsExpireTime};

            return true;
        }
    }
}
