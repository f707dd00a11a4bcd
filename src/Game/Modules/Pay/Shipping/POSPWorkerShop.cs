/*
 * Ships an artisan gift purchase. SceneModule adds a worker whose end value is the current game
 * server timestamp plus the record's Time, and the record's Diamond amount is added to the
 * player's diamonds. The action record holds the result of DeepCopy on the new worker and the
 * duration. An unknown gift id returns false with a null record.
 */
using Clientproto;
using Game.Core.Configs;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;
using Worker = Hotfix.Game.Entities.Worker;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 16 工匠礼包</summary>
    public class POSPWorkerShop : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeWorkerShop;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_Artisan_Record>(nameof(PayConf_Artisan_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            var currentServerStamp = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // For example, a server stamp of 1000 and a Time of 600 pass 1600, in whatever unit
            // the server stamp uses.
            var worker = GetModule<SceneModule>().AddWorker(currentServerStamp + gift.Time);

            GetModule<PlayerModule>().AddPlayerResources(ResourceType.Diamond, gift.Diamond, 300, true);

            actionRecord = new PARPayWorkerReceived {Worker = worker.DeepCopy<Worker>(), Duration = gift.Time};

            return true;
        }
    }
}
