// Replacement for vFrame's vFrame.Core.Behaviours.AudioPlayer: plays the clip of the AudioSource on the same
// object, with volume and mute, and calls back once a non-looping clip has finished.
using System;
using UnityEngine;

namespace vFrame.Core.Behaviours
{
    public class AudioPlayer : MonoBehaviour
    {
        private AudioSource _source;
        private Action _onFinished;
        private bool _playing;
        private bool _paused;

        public AudioSource Source
        {
            get
            {
                if (!_source)
                {
                    _source = GetComponent<AudioSource>() ?? gameObject.AddComponent<AudioSource>();
                }

                return _source;
            }
        }

        public float Volume
        {
            get => Source.volume;
            set => Source.volume = value;
        }

        /// <summary>
        /// Plays the source's clip from the start; onFinished runs when a non-looping clip ends (not on Stop).
        /// </summary>
        public void Play(bool loop, float volume, Action onFinished)
        {
            Source.loop = loop;
            Source.volume = volume;
            Source.Play();
            _onFinished = onFinished;
            _playing = true;
            _paused = false;
        }

        public void Stop()
        {
            _playing = false;
            _onFinished = null;
            Source.Stop();
        }

        public void Pause()
        {
            _paused = true;
            Source.Pause();
        }

        public void UnPause()
        {
            _paused = false;
            Source.UnPause();
        }

        public void Mute()
        {
            Source.mute = true;
        }

        public void UnMute()
        {
            Source.mute = false;
        }

        private void Update()
        {
            if (!_playing || _paused || Source.loop || Source.isPlaying)
            {
                return;
            }

            _playing = false;
            var onFinished = _onFinished;
            _onFinished = null;
            onFinished?.Invoke();
        }
    }
}
