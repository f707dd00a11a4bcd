/*
 * Base class for game modules that ties their side effects to an activation lifetime. Construction
 * sets up an event listener and a set of timer handles. OnCreate registers events, and OnDestroy
 * unregisters them and disposes the cancellation source. Activate creates a fresh cancellation
 * source; Deactivate removes tracked timers, runs OnDeactivate and cancels that source, which
 * cancels the token passed to requests, views and dialogs started through these helpers. The
 * remaining helpers wrap the app singletons' network, view, timer and audio services.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Clientproto;
using Cysharp.Threading.Tasks;
using Google.Protobuf;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Audio;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Scenes.Board;
using Hotfix.Game.UI.Dialog;
using XlsxConvert.Auto.AudioConf;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using vFrame.Core.Utils;
using Game;
using Game.Constant;
using Game.Network;
using Action = System.Action;

namespace Hotfix.Engine.Module
{
    public class ModuleBase : BaseObject
    {
        private EventListener<ModuleBase> _eventListener;
        private readonly HashSet<int> _timerHandles;
        private CancellationTokenSource _cts;

        /// <summary>
        /// The source exists only from the first Activate until OnDestroy; outside that window this
        /// throws NullReferenceException. The token is canceled by Deactivate and replaced on the
        /// next Activate.
        /// </summary>
        protected CancellationToken GetDestroyToken()
        {
            return _cts.Token;
        }

        protected ModuleBase()
        {
            _eventListener = new EventListener<ModuleBase>(this);
            _timerHandles = new HashSet<int>();
        }

        protected override void OnCreate()
        {
            _eventListener.RegisterEvents(1);
        }

        protected override void OnDestroy()
        {
            _eventListener.UnregisterEvents();
            _eventListener = null;
            _cts?.Dispose();
            _cts = null;
        }
        
        public void Activate()
        {
            // A canceled source cannot be reused, so every activation gets a new one, and the
            // previous one is disposed first.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            OnActivate();
        }

        public void Deactivate()
        {
            // Tracked timers are removed before OnDeactivate runs. The token is canceled after it,
            // so work that OnDeactivate starts with GetDestroyToken is canceled too.
            RemoveAllTimers();
            OnDeactivate();
            _cts?.Cancel();
        }

        protected ModuleBase GetModule(Type type)
        {
            return HotfixApp.Instance().GetModuleManager().GetModule(type);
        }
        protected T GetModule<T>() where T : ModuleBase
        {
            return HotfixApp.Instance().GetModuleManager().GetModule<T>();
        }
        
        protected async UniTask<Response> SendHttpRequest<TReq, TRsp>(ID cmd, TReq request, NetworkOptions options = null)
            where TRsp : class, IMessage, new()
            where TReq : IMessage
        {
            // Passes the module's current token, so Deactivate cancels the request. The reply
            // comes back as Response, while TRsp is handed to the network manager.
            return await HotfixApp.Instance().GetNetworkManager().SendHttpRequest<TReq, TRsp>(cmd, request, _cts.Token, options);
        }

        protected async UniTask CreateTopView<T>(object context = null, bool waitForRecycle = true) where T : class, IView
        {
            // A null view ends the call at once. Otherwise, when waitForRecycle is set, the call
            // waits until the view is recycled or the token is canceled.
            var ret = await View.CreateTopView<T>(GetDestroyToken(), context);
            if (ret == null)
            {
                return;
            }
            if (waitForRecycle)
            {
                await ret.WaitForRecycle(GetDestroyToken());
            }
        }

        public async UniTask<bool> ShowConfirmBox(string message, string title = null)
        {
            title = title ?? LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            var context = new DialogContext(title, message, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            var dialog = await View.CreateTopView<SimpleDialogPanel>(GetDestroyToken(), context);
            // ret stays false unless the green button is clicked before the dialog is recycled;
            // the red button sets it back to false.
            var ret = false;
            if (dialog == null)
            {
                return ret;
            }
            dialog.SetRedButtonClickListener(() =>
            {
                ret = false;
                return true;
            });
            dialog.SetGreenButtonClickListener(() =>
            {
                ret = true;
                return true;
            });
            await dialog.WaitForRecycle(GetDestroyToken());
            return ret;
        }

        public async UniTask ShowMessageBox(string message, string title = null)
        {
            title = title ?? LocalizationUtils.GetLocalizedText("ID_DIALOG_TITLE_TIPS");
            var context = new DialogContext(title, message, "ID_BUTTON_CANCLE", "ID_BUTTON_CONFIRM");
            var dialog = await View.CreateTopView<MessageDialog>(GetDestroyToken(), context);
            if (dialog == null)
            {
                return;
            }
            // The listener only returns true; the call then waits until the dialog is recycled.
            dialog.SetClickListener(() =>
            {
                return true;
            });
            await dialog.WaitForRecycle(GetDestroyToken());
        }

        protected int LoopCall(float interval, Action action, bool immediately = false)
        {
            var ret = TimerUtils.LoopCall(interval, action, immediately);
            // Recording the handle lets RemoveAllTimers, which Deactivate calls, stop the timer.
            _timerHandles.Add(ret);
            return ret;
        }
        
        /// <summary>
        /// Runs the action once after the duration; the handle is recorded like LoopCall's.
        /// </summary>
        protected int DelayCall(float duration, Action action)
        {
            var ret = TimerUtils.DelayCall(duration, action);
            _timerHandles.Add(ret);
            return ret;
        }

        protected void RemoveTimer(int handle)
        {
            TimerUtils.RemoveTimer(handle);
            _timerHandles?.Remove(handle);
        }

        protected void RemoveAllTimers()
        {
            if (_timerHandles == null)
            {
                return;
            }
            foreach (var handle in _timerHandles)
            {
                TimerUtils.RemoveTimer(handle);
            }
            // Clearing after the loop avoids changing the set while it is being enumerated.
            _timerHandles.Clear();
        }

        protected int PlaySoundById(SoundIdDef soundId, bool loop = false)
        {
            // The enum value is used directly as the sound config id.
            return PlaySoundById((int)soundId, loop);
        }

        protected int PlaySoundById(int cfgId, bool loop = false)
        {
            // Looks up the sound config record whose Id column equals cfgId.
            var record = GameApp.Instance().GetConfigReader().GetRecord<AudioConf_Sound_Record>("Id", cfgId);
            if (record == null || string.IsNullOrEmpty(record.Path))
            {
                // Returns 0 without playing anything when the record or its path is missing.
                return 0;
            }

            var audioManager = HotfixApp.Instance().GetAudioManager();
            var assetPath = PathUtils.Combine("Assets/Bundles/Audio", record.Path);
            // StartTime is divided by 1000 to give the delay, so 1500 becomes 1.5f.
            var delay = record.StartTime / 1000.0f;
            // Volume is divided by 100, so 80 becomes 0.8f.
            return audioManager.PlaySound(assetPath, record.Volume / 100f, loop, delay);
        }

        protected void StopSound(int audioId)
        {
            HotfixApp.Instance().GetAudioManager().StopSound(audioId);
        }

        protected int PlayMusicById(MusicIdDef musicId)
        {
            return PlayMusicById((int)musicId);
        }

        protected int PlayMusicById(int cfgId)
        {
            var record = GameApp.Instance().GetConfigReader().GetRecord<AudioConf_Music_Record>("Id", cfgId);
            if (record == null || string.IsNullOrEmpty(record.Path))
            {
                return 0;
            }

            var audioManager = HotfixApp.Instance().GetAudioManager();
            var assetPath = PathUtils.Combine("Assets/Bundles/Audio", record.Path);
            // Music always loops, and its volume is divided by 100 as for sounds; there is no
            // start delay.
            return audioManager.PlayMusic(assetPath, record.Volume / 100f, true);
        }

        protected void StopCurrentMusic()
        {
            HotfixApp.Instance().GetAudioManager().StopCurrentMusic();
        }

        protected void StopMusic(int audioId)
        {
            HotfixApp.Instance().GetAudioManager().StopMusic(audioId);
        }

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }
        
        protected virtual void OnEnterGame<T>(T data)
        {
        }

        protected virtual void OnReconnectGame<T>(T data)
        {
        }
    }
}
