/*
 * Routes game audio into three AudioGroups, for music, sounds and voice, kept under one root
 * object that survives scene loads. Activate builds the root and then the groups in order;
 * Deactivate cancels pending creation, recycles the groups and destroys the root, so the play and
 * stop methods rely on being called between the two. Music and voice each keep one current id:
 * starting a new track or voice stops the previous one, while sounds may overlap freely. The music
 * and voice groups destroy finished views; the sound group caches them for reuse.
 */
using System.Threading;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Manager;
using Hotfix.Engine.Views;
using UnityEngine;

namespace Hotfix.Engine.Audio
{
    public class AudioManager : ClientManager, IAudioManager
    {
        /// <summary>
        /// Replaced on every Activate and cancelled on Deactivate, so group creation still in
        /// progress receives the cancellation.
        /// </summary>
        private CancellationTokenSource _cts;
        
        private AudioGroup _musicGroup;
        private AudioGroup _soundGroup;
        private AudioGroup _voiceGroup;

        private string _curMusicPath;
        /// <summary>
        /// 0 means no current track; ids from AudioGroup start at 1.
        /// </summary>
        private int _curMusicAudioId;
        private int _curVoiceAudioId;

        private GameObject _audioRoot;

        /// <summary>
        /// A null or empty path returns 0 without touching the group; sound ids are not tracked
        /// here.
        /// </summary>
        public int PlaySound(string path, float volume, bool loop, float startTime = 0)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            return _soundGroup.Play(path, volume, loop, startTime);
        }

        public void StopSound(int audioId)
        {
            _soundGroup.Stop(audioId);
        }

        public void MuteSound()
        {
            _soundGroup.MuteAll();
        }

        public void UnMuteSound()
        {
            _soundGroup.UnMuteAll();
        }

        public bool IsSoundMuted()
        {
            return _soundGroup.IsMuted();
        }

        public int PlayMusic(string path, float volume, bool loop)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            // The same path while a track is current returns its id instead of restarting, e.g.
            // PlayMusic("a") twice gives one id and one playback.
            if (_curMusicPath == path && _curMusicAudioId > 0)
            {
                return _curMusicAudioId;
            }

            if (_curMusicAudioId > 0)
            {
                StopMusic(_curMusicAudioId);
            }

            var audioId = _musicGroup.Play(path, volume, loop);
            _curMusicAudioId = audioId;
            _curMusicPath = path;
            return audioId;
        }

        public void StopMusic(int audioId)
        {
            _musicGroup.Stop(audioId);
            // The group stops any id, but the current-track state is cleared only for the current
            // id, so stopping an older id leaves it recorded.
            if (audioId != _curMusicAudioId)
            {
                return;
            }

            _curMusicAudioId = 0;
            _curMusicPath = null;
        }

        public void StopCurrentMusic()
        {
            if (_curMusicAudioId <= 0)
            {
                return;
            }

            StopMusic(_curMusicAudioId);
        }

        public void MuteMusic()
        {
            _musicGroup.MuteAll();
        }

        public void UnMuteMusic()
        {
            _musicGroup.UnMuteAll();
        }

        public bool IsMusicMuted()
        {
            return _musicGroup.IsMuted();
        }

        public int PlayVoice(string path, float volume, bool loop)
        {
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }

            // Unlike music there is no same-path check: each call stops the previous voice and
            // starts anew.
            if (_curVoiceAudioId > 0)
            {
                StopVoice(_curVoiceAudioId);
            }

            var audioId = _voiceGroup.Play(path, volume, loop);
            _curVoiceAudioId = audioId;
            return audioId;
        }

        public void StopVoice(int audioId)
        {
            _voiceGroup.Stop(audioId);
            if (_curVoiceAudioId != audioId)
            {
                return;
            }

            _curVoiceAudioId = 0;
        }

        public override async UniTask Activate()
        {
            // Disposes a source left by an earlier Activate before replacing it.
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
            CreateAudioRoot();
            await CreateAudioGroups();
        }

        public override UniTask Deactivate()
        {
            if (_cts != null)
            {
                _cts.Cancel();
                _cts.Dispose();
                _cts = null;
            }

            DestroyAudioGroups();
            DestroyAudioRoot();

            return UniTask.CompletedTask;
        }
        
        private void CreateAudioRoot()
        {
            if (_audioRoot)
            {
                Object.Destroy(_audioRoot);
            }

            _audioRoot = new GameObject("Audio");
            Object.DontDestroyOnLoad(_audioRoot);
        }

        private void DestroyAudioRoot()
        {
            if (_audioRoot)
            {
                Object.Destroy(_audioRoot);
            }

            _audioRoot = null;
        }

        /// <summary>
        /// Each group is awaited in turn with the current token and then moved under _audioRoot, so
        /// CreateAudioRoot must run first.
        /// </summary>
        private async UniTask CreateAudioGroups()
        {
            AudioGroupContext context = null;

            context = new AudioGroupContext { Name = "MusicGroup", DestroyAudioOnFinished = true };
            var music = await View.CreateTopView<AudioGroup>(_cts.Token, context);
            _musicGroup = music;
            _musicGroup.PlaceToParent(_audioRoot.transform);

            context = new AudioGroupContext { Name = "SoundGroup", DestroyAudioOnFinished = false };
            var sound = await View.CreateTopView<AudioGroup>(_cts.Token, context);
            _soundGroup = sound;
            _soundGroup.PlaceToParent(_audioRoot.transform);

            context = new AudioGroupContext { Name = "VoiceGroup", DestroyAudioOnFinished = true };
            var voice = await View.CreateTopView<AudioGroup>(_cts.Token, context);
            _voiceGroup = voice;
            _voiceGroup.PlaceToParent(_audioRoot.transform);
        }

        private void DestroyAudioGroups()
        {
            // Unity's implicit bool skips groups never created or already destroyed; each field is
            // cleared either way.
            if (_musicGroup)
            {
                _musicGroup.Recycle();
            }

            _musicGroup = null;

            if (_soundGroup)
            {
                _soundGroup.Recycle();
            }
            
            _soundGroup = null;

            if (_voiceGroup)
            {
                _voiceGroup.Recycle();
            }
            
            _voiceGroup = null;
        }
    }
}
