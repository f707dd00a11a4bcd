/*
 * Ships a daily gift purchase. The gift id is looked up in the daily gift pay table and its
 * configured rewards are granted. The base helper then turns the grant results into a resource
 * reward record. With ShipToUI set, AddRewardsV2 receives the position from userData; otherwise
 * AddRewardsV1 grants the rewards without a position. An unknown gift id returns false with a null
 * record and grants nothing.
 */
using System.Collections.Generic;
using Clientproto;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 18 每日礼包</summary>
    public class POSPDailyGiftShop : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeDailyGift;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_DailyGift_Record>(nameof(PayConf_DailyGift_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            List<RewardReceivedData> rewards;
            if (userData.ShipToUI)
            {
                rewards = RewardUtils.AddRewardsV2(gift.Reward, userData.Position);
            }
            else
            {
                rewards = RewardUtils.AddRewardsV1(gift.Reward);
            }

            // The record is built after the grant, so the totals it reads include this purchase.
            actionRecord = BuildActionRecordFromRewardsData(rewards);

            return true;
        }
    }
}
