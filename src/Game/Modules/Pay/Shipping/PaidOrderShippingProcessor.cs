/*
 * Defines the shared shape of paid order shipping processors. Each subclass reports its shop type
 * and implements OnProcess, which looks up a gift, grants it and builds an action record; callers
 * go through the public Process, which forwards directly. The base class gives static access to
 * hotfix modules and the config reader. BuildActionRecordFromRewardsData turns granted rewards
 * into a record of deltas and current totals. ShippingExtraData carries whether rewards are
 * shipped toward a UI position.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clientproto;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Bubble;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Player.Actions;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Base;
using vFrame.Core.Extensions;
using vFrame.Core.Singletons;
using Game.Core.Configs;
using Game;
using PayRecordModule = Hotfix.Game.Modules.Pay.PayRecordModule;

namespace Hotfix.Game.Modules.Pay.Shipping
{
    /// <summary>
    /// Default leaves ShipToUI false and Position at Vector3.zero, so shipping takes the non-UI
    /// path; ToDefaultUI and ToUI set ShipToUI with a zero or a given position.
    /// </summary>
    public struct ShippingExtraData
    {
        /// <summary>
        /// These are expression-bodied getters, so each access builds a fresh value.
        /// </summary>
        public static ShippingExtraData Default => new ShippingExtraData();
        public static ShippingExtraData ToDefaultUI => new ShippingExtraData {ShipToUI = true, Position = Vector3.zero};

        public static ShippingExtraData ToUI(Vector3 position) => new ShippingExtraData {ShipToUI = true, Position = position};
        public bool ShipToUI;
        public Vector3 Position;
    }

    public abstract class PaidOrderShippingProcessor : BaseObject<CancellationToken>
    {
        public abstract EmShopType GetShopType();

        /// <summary>Process shipping process, with giftId and extra data to do the task.</summary>
        /// <remarks>giftId references as uniqueId for paid order in processor.</remarks>
        /// <param name="giftId">Record id (gift id).</param>
        /// <param name="userData">Extra shipping data.</param>
        public bool Process(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord)
        {
            // Process adds nothing around OnProcess; every processor in these files sets
            // actionRecord to null whenever it returns false.
            return OnProcess(giftId, userData, out actionRecord);
        }

        protected abstract bool OnProcess(int giftId, ShippingExtraData userData, out PARPayOrderBase actionRecord);

        #region do not touch

        /// <summary>Interect vframe method. for internal use only.</summary>
        protected override void OnCreate(CancellationToken module)
        {
            // The token passed on creation is stored for GetDestroyToken; nothing in this class
            // cancels or checks it.
            _cancellationToken = module;
        }

        /// <summary>Interect vframe method. for internal use only.</summary>
        protected override void OnDestroy()
        {
        }

        #endregion

        #region Internals

        private CancellationToken _cancellationToken;

        /// <summary>Get destroy token for life cycle limit. if token cancelled, the process should be cancelled.</summary>
        protected CancellationToken GetDestroyToken()
        {
            return _cancellationToken;
        }

        /// <summary>Get hotfix application module by type.</summary>
        protected static T GetModule<T>() where T : ModuleBase
        {
            // Modules come from the hotfix app singleton, while the config reader comes from the
            // vFrame GameApp singleton. Both Singleton types are imported, so each call is written
            // with its full namespace to avoid ambiguity.
            return Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        /// <summary>Get config reader to dump config file and retrieve data.</summary>
        protected static IConfigReader GetConfigReader()
        {
            return vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetConfigReader();
        }

        /// <summary>
        /// For each Diamond, Gold or Power reward, this adds one pair to ResourceAdded with the
        /// granted delta and one to ResourceTotal with the total read now, after the caller's
        /// grant. For example, Gold rewards of 50 and 30 with a resulting Gold of 580 give added
        /// (Gold,50),(Gold,30) and totals (Gold,580),(Gold,580).
        /// </summary>
        protected PARPayResourcesRewardReceived BuildActionRecordFromRewardsData(List<RewardReceivedData> rewards)
        {
            var playerModule = GetModule<PlayerModule>();
            var sceneModule = GetModule<SceneModule>();
            var actionRecord = new PARPayResourcesRewardReceived();
            foreach (var item in rewards)
            {
                switch (item.RewardType)
                {
                    case RewardTypeDef.Diamond:
                        actionRecord.ResourceAdded.Add((ResourceType.Diamond, item.ResourceDeltaValue));
                        actionRecord.ResourceTotal.Add((ResourceType.Diamond, playerModule.Diamond));
                        break;
                    case RewardTypeDef.Gold:
                        actionRecord.ResourceAdded.Add((ResourceType.Gold, item.ResourceDeltaValue));
                        actionRecord.ResourceTotal.Add((ResourceType.Gold, playerModule.Gold));
                        break;
                    case RewardTypeDef.Power:
                        actionRecord.ResourceAdded.Add((ResourceType.Power, item.ResourceDeltaValue));
                        // The Power total is read from SceneModule, not PlayerModule.
                        actionRecord.ResourceTotal.Add((ResourceType.Power, sceneModule.CurrentPower));
                        break;
                    case RewardTypeDef.Goods:
                        // Breaking induce maybe confusion when code extented. use Exception instead.
                        if (actionRecord.Bubble != null) throw new Exception("Bubble data duplicated!");
                        // Bubble stays null when GetBubbleData returns null for the id.
                        actionRecord.Bubble = GetModule<BubbleModule>().GetBubbleData(item.BubbleId)?.DeepCopy();
                        break;
                    default:
                        // Any other reward type throws, so no record is returned; the rewards the
                        // caller already granted are not reverted here.
                        throw new ArgumentOutOfRangeException();
                }
            }

            return actionRecord;
        }

        #endregion
    }
}
