/*
 * Translates client-side player action kinds into server protocol ACTION values through one
 * private lookup table. An unmapped kind does not throw: ClientActionToServerAction logs a warning
 * under the PlayerSync tag and returns ACTION.INVALID.
 */
using System.Collections.Generic;
using Clientproto;
using Game.Constant;
using vFrame.Core.Loggers;

namespace Hotfix.Common.Constant
{
    public static class PlayerActionDef
    {
        /// <summary>
        /// For example, MergeGoods returns ACTION.MERGE_GOODS_TO_NEW. A PlayerActionType absent
        /// from ActionMap returns ACTION.INVALID after the warning, so comparing against INVALID is
        /// how a caller tells a failed lookup from a real action.
        /// </summary>
        public static ACTION ClientActionToServerAction(PlayerActionType type)
        {
            if (ActionMap.TryGetValue(type, out var result))
            {
                return result;
            }
            
            Logger.Warning(LogTagDef.PlayerSync, "Get server action id failed: {0}", type);
            return ACTION.INVALID;
        }

        /// <summary>
        /// Declared below the method but still filled before first use, since static field
        /// initializers run when the class is initialized. Several client kinds share a server
        /// action: the four Pay…RewardReceive kinds all map to RECEIVE_RECHARGE_RESOURCES_REWARD,
        /// so the table cannot be reversed to recover the client kind. Each key appears once; a
        /// repeated key would make the collection initializer's Add throw during type
        /// initialization.
        /// </summary>
        private static readonly Dictionary<PlayerActionType, ACTION> ActionMap =
            new Dictionary<PlayerActionType, ACTION>
            {
                { PlayerActionType.MoveGoods, ACTION.MOVE_GOODS},
                { PlayerActionType.MergeGoods, ACTION.MERGE_GOODS_TO_NEW},
                { PlayerActionType.CollectGoods, ACTION.COLLECT_GOODS},
                { PlayerActionType.Dig, ACTION.DIG_NPC},
                { PlayerActionType.Build, ACTION.BUILD},
                { PlayerActionType.UnlockArea, ACTION.UNLOCK_AREA},
                { PlayerActionType.ActiveArea, ACTION.ACTIVATE_AREA},
                { PlayerActionType.OpenActivity, ACTION.ACTIVATION_ACTIVITY},
                { PlayerActionType.PurchaseVocher, ACTION.PURCHASE_ACTIVITY_VOUCHER},
                { PlayerActionType.ActivityAwardReceive, ACTION.RECEIVE_ACTIVITY_REWARD},
                { PlayerActionType.ShopPurchase, ACTION.PURCHASE_SHOP},
                { PlayerActionType.ShopRefresh, ACTION.REFRESH_SHOP},
                { PlayerActionType.PayResourcesRewardReceive, ACTION.RECEIVE_RECHARGE_RESOURCES_REWARD},
                { PlayerActionType.PayGiftShopRewardReceive, ACTION.RECEIVE_RECHARGE_RESOURCES_REWARD},
                { PlayerActionType.PayWorkerShopRewardReceive, ACTION.RECEIVE_RECHARGE_RESOURCES_REWARD},
                { PlayerActionType.PayIslandShopRewardReceive, ACTION.RECEIVE_RECHARGE_RESOURCES_REWARD},
                { PlayerActionType.TimeLimitGiftOpen, ACTION.UNLOCK_LIMITED_GIFT},
                { PlayerActionType.HeroLevelUp, ACTION.UPGRADE_WHITER},
                { PlayerActionType.MakeOrder, ACTION.RECIPE_GENERATE},
                { PlayerActionType.RecvOrder, ACTION.RECIPE_ACCEPT},
                { PlayerActionType.DispatchOrder, ACTION.RECIPE_SUBMIT},
                { PlayerActionType.SpeedUpOrder, ACTION.RECIPE_SPEED_UP},
                { PlayerActionType.ManualShopPurchase, ACTION.MANUAL_SHOP_BUY_GOODS},
                { PlayerActionType.ManualShopRefresh, ACTION.MANUAL_SHOP_OPEN_TIME_RAFRESH},
                { PlayerActionType.ManualShopScratcherRefresh, ACTION.MANUAL_SHOP_LOTTERY_REFRESH},
                { PlayerActionType.ManualShopScratcher, ACTION.MANUAL_SHOP_LOTTERY_BUY_GOODS},
                { PlayerActionType.TreeReplace, ACTION.CHANGE_TREE_POSITION},
            };
    }
}
