/*
 * Wraps one pooled AudioPlayer: Refresh loads a clip into it and starts playback, Close stops it
 * and resets it so AudioGroup can queue it for reuse. The finish callback from the context is
 * forwarded with this view, letting the group stop the playback by AudioId.
 */
using System;
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.Core.Behaviours;

namespace Hotfix.Engine.Audio
{
    [Asset("Assets/Bundles/Audio/AudioPlayer.prefab", true)]
    public class AudioView : GameObjectView
    {
        /// <summary>
        /// Binds the AudioPlayer on the view's own object.
        /// </summary>
        [Component("/")]
        public AudioPlayer Player;
        
        public int AudioId;
        public float Volume = 1;

        private bool _loop;
        private Action<AudioView> _onPlayFinished;

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            var viewContext = (AudioViewContext)context;
            Volume = viewContext.Volume;
            _loop = viewContext.Loop;
            _onPlayFinished = viewContext.OnPlayFinished;

            Player.Source.clip = viewContext.Clip;
            // The start time is set before Play so playback begins there.
            Player.Source.time = viewContext.StartTime;
            Player.Play(viewContext.Loop, viewContext.Volume, OnPlayFinished);
            
            return UniTask.FromResult(true);
        }

        protected override bool OnClose()
        {
            // When the Player component no longer exists the reset is skipped.
            if (!Player)
            {
                return true;
            }

            Player.Stop();
            Player.Source.clip = null;
            Player.Source.loop = false;
            Volume = 1;
            // Dropping the callback keeps a reused view from reporting a finish for the id it
            // played last.
            _onPlayFinished = null;
            return true;
        }

        private void OnPlayFinished()
        {
            _onPlayFinished?.Invoke(this);
        }
    }

    public sealed class AudioViewContext
    {
        public AudioClip Clip;
        public bool Loop;
        public float Volume;
        public float StartTime;
        public Action<AudioView> OnPlayFinished;

        public AudioViewContext(AudioClip clip, float volume, bool loop, float startTime,
                                Action<AudioView> onPlayFinished = null)
        {
            Clip = clip;
            Volume = volume;
            Loop = loop;
            StartTime = startTime;
            OnPlayFinished = onPlayFinished;
        }
    }
}
