/*
 * Base for pooled player action records: each record takes a sequence number from a shared static
 * counter, plus the current scene id and the game server time, when it is constructed. Serialize
 * fills the common Action fields and then hands the message to OnSerialize so a subclass can add
 * its own content. Subclasses also supply the action type and Reset.
 */
using Clientproto;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Loggers;
using vFrame.Core.ObjectPools;
using static Game.Constant.LogTagDef;

namespace Hotfix.Game.Modules.Player
{
    /// <summary> 玩家操作记录基类 </summary>
    public abstract class PlayerActionRecord : IPlayerActionRecord, IPoolObjectResetable
    {
        /// <summary>
        /// Shared across all records. The constructor pre-increments it, so each record gets the
        /// counter value after its own increment: a counter of 7 gives index 8 and leaves the
        /// counter at 8.
        /// </summary>
        public static ulong ActionIndex;
        private readonly ulong _actionIndex;
        private readonly int _sceneId;
        private readonly long _actionTime;
        protected PlayerActionRecord()
        {
            _actionIndex = ++ActionIndex;
            // Scene, index and time are captured when the record is created.
            _sceneId = GetCurrentSceneId();
            _actionTime = GetServerTime();
        }

        public abstract PlayerActionType GetActionType();

        public ulong GetActionIndex() => _actionIndex;

        public Action Serialize()
        {
            var serverActionData = new Action
            {
                // 内容无关的序列化部分
                ActionIndex = _actionIndex,
                ActionId = (uint)PlayerActionDef.ClientActionToServerAction(GetActionType()),
                ActionTime = _actionTime,
                SceneId = _sceneId
            };
            // 子类实现此方法
            OnSerialize(ref serverActionData);
            return serverActionData;
        }

        /// <summary>
        /// Default for subclasses that add nothing. The common fields from Serialize still go out,
        /// and only a warning is logged.
        /// </summary>
        protected virtual void OnSerialize(ref Action serverActionData)
        {
            Logger.Warning(PlayerSync, "Unhandled client player action record: {0}", GetActionType());
        }

        #region utils

        private static int GetCurrentSceneId()
        {
            return HotfixApp.Instance().GetModuleManager().GetModule<SceneModule>().CurrentSceneId;
        }

        protected static T GetModule<T>() where T : ModuleBase
        {
            return HotfixApp.Instance().GetModuleManager().GetModule<T>();
        }

        private static long GetServerTime()
        {
            return HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
        }
        
        
        #endregion

        public abstract void Reset();
    }
}
