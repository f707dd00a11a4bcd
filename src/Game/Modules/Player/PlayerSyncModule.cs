/*
 * Uploads player data through PlayerDataUploadModule on three triggers: a 10-second loop started
 * each time a scene is entered, every application focus change, and, outside the editor, a quit
 * vote that is refused until a final sync has run and the application quits itself. A _paused
 * flag, set by PauseUpload and by the re-login event and cleared by ResumeUpload, silences all
 * three triggers. Failed loop uploads are counted under a PlayerPrefs key reset on activation, and
 * every third failure quits the application.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using Game.Common;
using Game.Constant;
using Game;
using Hotfix.Engine.Base.Components;
using Hotfix.Game.Modules.Scene;
using UnityEngine;
using vFrame.Core.Events;
using Loggers = vFrame.Core.Loggers;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Modules.Player
{
    public class PlayerSyncModule : PlayerDataModuleBase, IEventListener, IVoteListener
    {
        /// <summary>
        /// PlayerPrefs key counting failed timed uploads; OnActivate sets it back to 0.
        /// </summary>
        private const string PlayerSyncKey = "PlayerSyncKey";
        /// <summary>
        /// 0 means no loop timer is running; StopTimer and OnEnterScene rely on that.
        /// </summary>
        private int _timerHandle;
        private bool _paused = false;
        /// <summary>
        /// Listener handles, with 0 meaning not subscribed so UnsubscribeEvents skips the removal.
        /// </summary>
        private uint _focusChangedHandle;
        private uint _wantsToQuitHandle;

        public async UniTask<bool> SyncImmediately()
        {
            // Not being ready counts as success, so the loop does not add a failure for it.
            if (!IsReadyToUpload())
            {
                return true;
            }

            return await GetModule<PlayerDataUploadModule>().UploadClientData();
        }

        public void PauseUpload()
        {
            _paused = true;
        }

        public void ResumeUpload()
        {
            _paused = false;
        }

        protected override void OnActivate()
        {
            base.OnActivate();

            SubscribeEvents();
            
            //初始化上传次数
            PlayerPrefsUtils.SetInt(PlayerSyncKey,  0);
        }

        protected override void OnDeactivate()
        {
            UnsubscribeEvents();

            StopTimer();
            base.OnDeactivate();
        }

        private void SubscribeEvents()
        {
            IEventDispatcher dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            _focusChangedHandle = dispatcher.AddEventListener(this, EventIdDef.OnApplicationFocus);//焦点变化
            if (!Application.isEditor)
            {
                // In the editor this handle stays 0, so quitting there is never held back for a
                // sync.
                _wantsToQuitHandle = dispatcher.AddVoteListener(this, EventIdDef.OnApplicationWantsToQuit);//只监听退出游戏回调, 编辑器下先屏蔽
            }
        }

        private void UnsubscribeEvents()
        {
            IEventDispatcher dispatcher = Singleton<GameApp>.Instance().GetEventDispatcher();
            if (_focusChangedHandle > 0)
            {
                dispatcher.RemoveEventListener(_focusChangedHandle);
            }
            _focusChangedHandle = 0;
            
            if (_wantsToQuitHandle > 0)
            {
                dispatcher.RemoveVoteListener(_wantsToQuitHandle);
            }
            _wantsToQuitHandle = 0;
        }

        private async void OnLoopUpdate()
        {
            // The pause is checked only when the tick starts; a pause set while an upload is
            // running does not stop it.
            if (_paused)
            {
                return;
            }
            
            var success = await SyncImmediately();
            if (!success)
            {
                // The count is saved at once and survives restarts until the next activation
                // resets it: failures 1 and 2 only count, the third makes 3 % 3 == 0 and quits,
                // and the sixth quits again.
                int num = PlayerPrefsUtils.GetInt(PlayerSyncKey, 0) + 1;
                PlayerPrefsUtils.SetInt(PlayerSyncKey, num);
                PlayerPrefsUtils.Save();
                if (PlayerPrefsUtils.GetInt(PlayerSyncKey, 0) % 3 == 0)
                {
                    ApplicationUtils.Quit();
                }
            }
        }

        //---------------------------------------Events Start-----------------------------------------

        [Event(EventIdDef.AfterEnterScene)]
        public void OnEnterScene(IEvent e)
        {
            // Removing the old timer first keeps a single loop running when scenes are entered
            // repeatedly.
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }
            _timerHandle = LoopCall(10f, OnLoopUpdate, false);
            
            LogEnterSceneData(e.GetContext() as S2C_EnterScene);
        }

        [Event(EventIdDef.OnReLogin)]
        public void OnSessionError(IEvent e)
        {
            Loggers.Logger.Info(LogTagDef.PlayerSync, $"Session error, pause player data sync");
            // Only pauses; nothing in this module resumes the uploads after a re-login.
            PauseUpload();
        }

        private void StopTimer()
        {
            if (_timerHandle > 0)
            {
                RemoveTimer(_timerHandle);
            }
            
            _timerHandle = 0;
        }

        private async UniTaskVoid SyncImmediatelyAndQuit()
        {
            Loggers.Logger.Info(LogTagDef.PlayerSync,$"Sync player data before quit..");
            // Quits after the sync whatever its result.
            await SyncImmediately();
            Loggers.Logger.Info(LogTagDef.PlayerSync, $"Sync player data finished, quit.");
            ApplicationUtils.Quit();
        }

        public void OnEvent(IEvent e)
        {
            if (_paused)
            {
                return;
            }
            
            // Both gaining and losing focus start a sync, which is not awaited.
            if ((EventIdDef)e.GetEventID() == EventIdDef.OnApplicationFocus)
            {
                var focus = (bool)e.GetContext();
                Loggers.Logger.Info(LogTagDef.PlayerSync, "🔄 应用焦点变化触发数据同步, 获得焦点: {0}, 时间: {1}", focus, System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"));
                SyncImmediately().Forget();
            }
        }

        public bool OnVote(IVote e)
        {
            if (_paused)
            {
                // While paused the vote returns true, so the quit goes ahead without a final sync.
                return true;
            }
            
            if ((EventIdDef)e.GetVoteID() == EventIdDef.OnApplicationWantsToQuit)
            {
                SyncImmediatelyAndQuit().Forget();
                return false; //等数据同步完成再退出, 所以vote结果设为false
            }
            
            return true;
        }

        //---------------------------------------Events End-----------------------------------------
    }
}
