/*
 * Plays audio clips as pooled child views and tracks each playback by an integer id. Play
 * allocates an id and a cancellation source, then a fire-and-forget task loads the clip (for a
 * path), fetches a cached or new AudioView, refreshes it with the clip and registers it in
 * _audioViews under the id. Stop, Pause and the other id-based calls act only on registered views.
 * Stopping closes the view and then destroys it or queues it for reuse, depending on the caller's
 * flag and the group's DestroyAudioOnFinished setting. The mute flag is kept on the group, so
 * views fetched later start muted or unmuted to match it.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using vFrame.Core.Loggers;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Behaviours;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Engine.Audio
{
    [Asset("Assets/Bundles/Audio/AudioGroup.prefab", true)]
    [ViewLevel(ViewDef.ViewLevel.TopView)]
    public class AudioGroup : GameObjectView
    {
        /// <summary>
        /// Static, so ids are unique across every AudioGroup, not per group; pre-increment makes
        /// the first id 1, which leaves 0 free to mean "no audio", as GetPlayerAudioId and
        /// AudioManager use it.
        /// </summary>
        private static int _audioId;

        // 静音
        private bool _muted;

        // 当前AudioGroup中的所有音频
        private Dictionary<int, AudioView> _audioViews;

        // 所有播放过音频的异步句柄
        private Dictionary<int, CancellationTokenSource> _audioTokens;
        /// <summary>
        /// Closed views kept for reuse; RecycleAudioView enqueues here when not destroying and
        /// GetOrSpawnAudioView dequeues from here before creating a new subview.
        /// </summary>
        private Queue<AudioView> _audioViewCache;

        // 是否在播放结束时删除游戏对象
        private bool _destroyAudioOnFinished;

        // 播放完成回调
        private Action<AudioView> _onPlayFinished;

        // 音量
        private float _volume = 1;

        /// <summary>
        /// The context must be an AudioGroupContext or the casts throw; the collections are created
        /// here, so the id-based methods need the group opened first.
        /// </summary>
        protected override async UniTask<bool> OnOpen(object context)
        {
            _destroyAudioOnFinished = ((AudioGroupContext)context).DestroyAudioOnFinished;
            _audioViews = new Dictionary<int, AudioView>();
            _audioTokens = new Dictionary<int, CancellationTokenSource>();
            _audioViewCache = new Queue<AudioView>();
            // Caches the method as one delegate so every AudioViewContext shares it instead of
            // allocating one per play.
            _onPlayFinished = OnPlayFinished;
            GameObject.name = ((AudioGroupContext)context).Name ?? "AudioGroup";
            return await UniTask.FromResult(true);
        }

        protected override bool OnClose()
        {
            // Closing the group destroys every registered view instead of queueing it for reuse.
            StopAll(true);
            return true;
        }

        public void SetVolume(float value)
        {
            _volume = value;
            UpdateVolume();
        }

        /// <summary>
        /// Acts on registered views only; views fetched later read _muted in GetOrSpawnAudioView.
        /// </summary>
        public void MuteAll()
        {
            if (_audioViews != null)
            {
                foreach (var audioView in _audioViews)
                {
                    audioView.Value.Player.Mute();
                }
            }

            _muted = true;
        }

        public void UnMuteAll()
        {
            if (_audioViews != null)
            {
                foreach (var audioView in _audioViews)
                {
                    audioView.Value.Player.UnMute();
                }
            }

            _muted = false;
        }

        public bool IsMuted()
        {
            return _muted;
        }

        /// <summary>
        /// Returns the id at once, before loading ends, so GetAudioPlayer returns null for it until
        /// the view is registered; Stop on it meanwhile cancels the pending request.
        /// </summary>
        public int Play(string path, float volume = 1f, bool loop = false, float startTime = 0f)
        {
            var audioId = NewAudioId();
            var tokenSource = new CancellationTokenSource();
            _audioTokens[audioId] = tokenSource;
            LoadAndPlayAsync(tokenSource.Token, audioId, path, volume, loop, startTime).Forget();
            return audioId;
        }

        public int Play(AudioClip clip, float volume = 1f, bool loop = false, float startTime = 0f)
        {
            var audioId = NewAudioId();
            var tokenSource = new CancellationTokenSource();
            _audioTokens[audioId] = tokenSource;
            PlayAsync(tokenSource.Token, audioId, clip, volume, loop, startTime).Forget();
            return audioId;
        }

        public void StopAll(bool destroy = false)
        {
            foreach (var pair in _audioViews)
            {
                var audioId = pair.Key;
                var audioView = pair.Value;
                // With DestroyAudioOnFinished set, views are always destroyed; otherwise only when
                // destroy is true.
                var isDestroy = destroy || _destroyAudioOnFinished;
                RecycleAudioView(audioView, isDestroy);
                CancelAsyncRequest(audioId);
            }

            // Cleared in one step after the loop, since removing entries inside the foreach would
            // break the enumeration.
            _audioViews.Clear();
        }

        public void Stop(int audioId, bool destroy = false)
        {
            if (_audioViews.TryGetValue(audioId, out var flagGO))
            {
                var isDestroy = destroy || _destroyAudioOnFinished;
                RecycleAudioView(flagGO, isDestroy);
            }

            // Also cancels a request still loading, so a stopped id never starts playing later.
            CancelAsyncRequest(audioId);
            _audioViews.Remove(audioId);
        }

        public void Pause(int audioId)
        {
            if (_audioViews.TryGetValue(audioId, out var flagGO))
            {
                flagGO.Player.Pause();
            }
        }

        public void UnPause(int audioId)
        {
            if (_audioViews.TryGetValue(audioId, out var flagGO))
            {
                flagGO.Player.UnPause();
            }
        }

        public AudioPlayer GetAudioPlayer(int audioId)
        {
            if (_audioViews.TryGetValue(audioId, out var flagGO))
            {
                return flagGO.Player;
            }

            return null;
        }

        private static int NewAudioId()
        {
            return ++_audioId;
        }

        /// <summary>
        /// Linear search by reference; returns 0 when the player is not registered, an id
        /// NewAudioId never issues.
        /// </summary>
        protected int GetPlayerAudioId(AudioPlayer player)
        {
            foreach (var pair in _audioViews)
            {
                if (pair.Value.Player == player)
                {
                    return pair.Key;
                }
            }

            return 0;
        }

        private void UpdateVolume()
        {
            foreach (var pair in _audioViews)
            {
                var audioView = pair.Value;
                // For example, a group volume of 0.5 and a view Volume of 0.8 give a player volume
                // of 0.4.
                audioView.Player.Volume = _volume * audioView.Volume;
            }
        }

        /// <summary>
        /// Reused views are reopened, new ones are created as subviews under this group's
        /// transform; mute is applied on every fetch because a cached view keeps the state it last
        /// had.
        /// </summary>
        private async UniTask<AudioView> GetOrSpawnAudioView(int audioId)
        {
            AudioView audioView;
            if (_audioViewCache.Count > 0)
            {
                audioView = _audioViewCache.Dequeue();
                await audioView.Open();
            }
            else
            {
                audioView = await CreateSubView<AudioView>(Transform);
            }

            if (IsMuted())
            {
                audioView.Player.Mute();
            }
            else
            {
                audioView.Player.UnMute();
            }

            // Stored so OnPlayFinished can map the view back to its id.
            audioView.AudioId = audioId;
            return audioView;
        }

        private void RecycleAudioView(AudioView view, bool destroy)
        {
            view.Close();

            if (destroy)
            {
                view.Recycle();
                return;
            }

            _audioViewCache.Enqueue(view);
        }

        /// <summary>
        /// Unknown ids are ignored; the source stays in _audioTokens, and cancelling it again later
        /// leaves it unchanged.
        /// </summary>
        private void CancelAsyncRequest(int audioId)
        {
            if (!_audioTokens.TryGetValue(audioId, out var tokenSource))
            {
                return;
            }

            tokenSource.Cancel();
        }

        private async UniTaskVoid PlayAsync(CancellationToken token, int audioId, AudioClip clip, float volume = 1,
                                            bool loop = false, float startTime = 0)
        {
            var audioView = await GetOrSpawnAudioView(audioId);
            // Fetching may await, so the token is checked afterwards; a cancelled request destroys
            // the fetched view instead of registering it.
            if (token.IsCancellationRequested)
            {
                audioView.Destroy();
                CancelAsyncRequest(audioId);
                return;
            }

            // Requested volume times group volume, e.g. 0.8 and 0.5 give 0.4.
            var v = volume * _volume;
            await audioView.Refresh(new AudioViewContext(clip, v, loop, startTime, _onPlayFinished));
            // Only from here on do Stop, Pause and GetAudioPlayer see this id.
            _audioViews.Add(audioId, audioView);

            CancelAsyncRequest(audioId);
        }

        private async UniTaskVoid LoadAndPlayAsync(CancellationToken token, int audioId, string path, float volume = 1,
                                                   bool loop = false, float startTime = 0)
        {
            var clip = await LoadAssetAsync<AudioClip>(path);

            // Unity's implicit bool is false for a null or destroyed clip; the failure is logged
            // and no view is fetched.
            if (!clip)
            {
                Logger.Error(LogTagDef.Audio, "Load audio failed, path: {0}", path);
            }
            else
            {
                if (!token.IsCancellationRequested)
                {
                    var audioView = await GetOrSpawnAudioView(audioId);
                    if (token.IsCancellationRequested)
                    {
                        audioView.Destroy();
                    }
                    else
                    {
                        var v = volume * _volume;
                        await audioView.Refresh(new AudioViewContext(clip, v, loop, startTime, _onPlayFinished));
                        _audioViews.Add(audioId, audioView);
                    }
                }
            }

            // Runs on failure, cancellation and success alike, so the token is cancelled once the
            // request ends.
            CancelAsyncRequest(audioId);
        }

        private void OnPlayFinished(AudioView view)
        {
            // Passing false lets the group's DestroyAudioOnFinished decide between destroying and
            // caching the finished view.
            Stop(view.AudioId, false);
        }

        /// <summary>
        /// No parent at creation; AudioManager moves each group under its audio root afterwards.
        /// </summary>
        protected override Transform GetTopViewInitialParent()
        {
            return null;
        }
    }

    public sealed class AudioGroupContext
    {
        public string Name;
        public bool DestroyAudioOnFinished;
    }
}
