/*
 * Ships a purchased land gift. The gift id is checked against the island pay table, and
 * BuyLandModule is then asked to change the land tied to that gift. Finally the resulting area's
 * id and state are reported in a PARPayLandReceived record. If either the config lookup or the
 * land state change fails, the method returns false with a null record.
 */
using Clientproto;
using Game.Core.Configs;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.PayConf;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>Pay Order Shipping Processor for iap id 11  购买礼包岛屿 </summary>
    public class POSPBuyLand : PaidOrderShippingProcessor
    {
        public override EmShopType GetShopType()
        {
            return EmShopType.TypeBuyLand;
        }

        protected override bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            var gift = GetConfigReader().GetRecord<PayConf_Islands_Record>(nameof(PayConf_Islands_Record.GiftId), giftId);
            if (gift == null)
            {
                actionRecord = null;
                return false;
            }

            var buyLandModule = GetModule<BuyLandModule>();

            // The state change runs before the land and area are read, so the area state copied
            // below is read after the change.
            if (!buyLandModule.ChangeLandStateByGiftId(giftId, true))
            {
                actionRecord = null;
                Debug.LogError("POSPBuyLand get landContext fail!");
                return false;
            }

            var landContext = buyLandModule.GetLandByGiftId(giftId);
            var area = GetModule<AreaModule>().GetArea(landContext.AreaId);
            // Id and the int-cast State are plain values, so later changes to the live area do not
            // alter this record.
            actionRecord = new PARPayLandReceived
            {
                Area = new Clientproto.Area
                {
                    Id = area.Id,
                    State = (int) area.State
                }
            };
            return true;
        }
    }
}
