/*
 * Ships a shop gift purchase. The gift id is matched against the GiftId column of the gift pay
 * table, and the record's rewards are granted. The resulting grant data becomes the action record
 * through the base helper. The ShipToUI flag decides whether rewards are granted with the caller's
 * position (V2) or without one (V1). An unknown gift id returns false with a null record, before
 * anything is granted.
 */
using System.Collections.Generic;
using Clientproto;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game;
using Game.Core.Configs;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;
using Hotfix.Engine;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 17 商城礼包</summary>
    public class POSPGiftShop : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeGiftShop;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_Gift_Record>(nameof(PayConf_Gift_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            // do ship rewards
            List<RewardReceivedData> rewards;
            if (userData.ShipToUI)
            {
                rewards = RewardUtils.AddRewardsV2(gift.Reward, userData.Position);
            }
            else
            {
                rewards = RewardUtils.AddRewardsV1(gift.Reward);
            }

            // update action record
            actionRecord = BuildActionRecordFromRewardsData(rewards);

            return true;
        }
    }
}
