/*
 * Queues player action records and writes each one to a log file as it is added. The records are
 * uploaded in batch to the server together with the client's full data. Entering a scene starts a
 * 10 second loop that uploads while ready, and a failed upload stops the loop until the next scene
 * entry. After a successful upload, records whose index is at or below the counter value read
 * before the request are dropped from the queue. Login sets the shared record counter from the
 * server's value so that new indices continue from it.
 */
using System.Collections.Generic;
using Clientproto;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Game.Modules.Scene;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.Core.ObjectPools;
using static Game.Constant.LogTagDef;
using Action = System.Action;

namespace Hotfix.Game.Modules.Player
{
    /// <summary> 玩家操作记录模组 </summary>
    public class PlayerActionReportModule : PlayerDataModuleBase
    {
        /// <summary>
        /// Pending records, oldest first. They stay here until the server has acknowledged them by
        /// index.
        /// </summary>
        private readonly Queue<IPlayerActionRecord> _actionQueue = new Queue<IPlayerActionRecord>();
        private int _timerHandle;
        
        protected override void OnActivate()
        {
            base.OnActivate();

            InitLogFile("action_records");
        }

        protected override void OnDeactivate()
        {
            _actionQueue.Clear();
            
            base.OnDeactivate();
        }

        public void AddActionRecord(IPlayerActionRecord record)
        {
            _actionQueue.Enqueue(record);
            // The record is serialized once here for the file log; the upload serializes it again.
            LogRecord(record);
        }

        private void LogRecord(IPlayerActionRecord record)
        {
            // 拿到序列化的数据，字符化存到日志表
            var action = record.Serialize();
            var actionData = action.ToString();
            LogToFileAction?.Invoke(actionData);
        }

        /// <summary> 向服务器发送操作数据 </summary>
        public async UniTask<bool> UploadActionRecords()
        {
            // Read before the await so that records created while the request is in flight get
            // higher indices and survive the removal below.
            ulong actionIndex = PlayerActionRecord.ActionIndex;
            // 收集操作记录(并序列化)
            if (!CollectPlayerActionRecords(out var ctx)) 
            {
                return true;
            }
            // 发送网络包
            var resp = await SendHttpRequest<C2S_Action, S2C_Action>(ID.Action, ctx, NetworkOptions);
            // 网络错误
            if (!resp.NetworkOk)
            {
                Logger.Warning(PlayerSync, "Player action records upload failed, network error: {0}", CompressString(ctx.ToString()));
                return false;
            }
            if (!resp.Ok)
            {
                // A parameter error is not logged as an error, but it still returns false and so
                // stops the loop.
                if (resp.RespRet != ErrorCodeDef.Error_Action_Param)
                {
                    Logger.Error(PlayerSync, "Player action records upload failed, uid: {0}, error code: {1}, data: {2}", GetUID(), resp.RespRet, CompressString(ctx.ToString()));
                }
                return false;
            }

            var respBody = resp.Data as S2C_Action;
            if (respBody == null)
            {
                return false;
            }

            // 出错
            if (respBody.IsFailed)
            {
                Logger.Warning(PlayerSync, "Action record process failed at server, id: {0}", (ACTION)respBody.FailedActionId);
            }
            // 对账
            if (respBody.ActionIndex != actionIndex)
            {
                Logger.Warning(PlayerSync, "Action index does not match after sync records, client: {0}, server: {1}", actionIndex, respBody.ActionIndex);
            }
            // 移除已经同步的记录
            RemoveSyncedRecords(actionIndex);
            
            var data = JsonUtils.PrettyPrint(ctx);
            LogToFileAction?.Invoke("Full Data uploaded: " + data);
            return true;
        }

        /// <summary>
        /// Being async void, the call returns to the timer at the first await.
        /// </summary>
        private async void OnLoopUpdate()
        {
            // As the player sync's loop, only while a scene is there to collect the full data of.
            if (IsReadyToUpload() && !await UploadActionRecords())
            {
                FailOnUpload();
            }
        }

        private void FailOnUpload()
        {
            Logger.Warning(PlayerSync, "Player action sync failed, stopping loop update..");
            RemoveTimer(_timerHandle);
            _timerHandle = 0;
        }


        #region event callbacks

        [Event(global::Game.Constant.EventIdDef.AfterEnterScene)]
        public void OnEnterScene(IEvent e)
        {
            // Clears any existing loop so that repeated scene entries keep a single timer.
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }
            _timerHandle = LoopCall(10f, OnLoopUpdate, false);
        }

        [Event(global::Game.Constant.EventIdDef.UserLogin)]
        public void OnUserLogin(IEvent e)
        {
            var context = e.GetContext() as S2C_Login;
            if (context == null)
            {
                return;
            }
            // The counter restarts from the server's last known index, so the next record gets
            // that value plus one.
            PlayerActionRecord.ActionIndex = context.ActionIndex;
        }

        #endregion

        #region utils

        /// <summary> 收集玩家操作记录数据 </summary>
        private bool CollectPlayerActionRecords(out C2S_Action action)
        {
            action = new C2S_Action
            {
                // 完整数据
                SetData = CollectClientFullData(),
                // 操作记录
                ActionInfo = new ActionInfo
                {
                    // 发送时的场景
                    SceneId = GetCurrentSceneId(),
                    SendTime = GetServerTime()
                }
            };

            // Records are only serialized here, not dequeued, so a failed upload leaves them for
            // the next try.
            foreach (var record in _actionQueue)
            {
                var serverActionData = record.Serialize();
                action.ActionInfo.ActionList.Add(serverActionData);
            }
            return true;
        }

        /// <summary> 根据 索引移除已同步的操作记录 </summary>
        private void RemoveSyncedRecords(ulong actionIndex)
        {
            // Stops at the first record with a higher index. For example, queued indices 5, 6, 7,
            // 8 with index 7 removes 5 to 7 and keeps 8.
            while (_actionQueue.Count > 0 && _actionQueue.Peek().GetActionIndex() <= actionIndex)
            {
                _actionQueue.Dequeue();
            }
        }

        #endregion
    }
}
