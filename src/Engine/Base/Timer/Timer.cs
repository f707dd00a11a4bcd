using System;
using Cysharp.Threading.Tasks;
using UnityEngine;

namespace Hotfix.Engine.Base.Timer
{
    /// <summary>
    /// Calls onComplete once duration seconds have passed, or every duration seconds when looped,
    /// and onUpdate every frame with the seconds passed in the current cycle. A timer ticks once a
    /// frame on the engine loop, with Time.time as its clock (Time.realtimeSinceStartup when
    /// useRealTime), until it completes or is cancelled. A timer with an owner stops for good as
    /// soon as the owner is destroyed.
    /// </summary>
    public class Timer
    {
        private readonly float _duration;
        private readonly bool _isLooped;
        private readonly bool _useRealTime;
        private readonly Action _onComplete;
        private readonly Action<float> _onUpdate;
        private readonly GameObject _autoDestroyOwner;
        private readonly bool _hasAutoDestroyOwner;

        private float _startTime;
        private bool _isCompleted;
        private bool _isCancelled;

        private Timer(float duration, Action onComplete, Action<float> onUpdate, bool isLooped, bool useRealTime,
                      GameObject autoDestroyOwner)
        {
            _duration = duration;
            _onComplete = onComplete;
            _onUpdate = onUpdate;
            _isLooped = isLooped;
            _useRealTime = useRealTime;
            _autoDestroyOwner = autoDestroyOwner;
            _hasAutoDestroyOwner = !ReferenceEquals(autoDestroyOwner, null);
            _startTime = GetTime();
        }

        /// <summary>
        /// Starts a timer; it runs from the next frame on. The returned timer can be cancelled.
        /// </summary>
        public static Timer Register(float duration, Action onComplete, Action<float> onUpdate = null,
                                     bool isLooped = false, bool useRealTime = false, GameObject autoDestroyOwner = null)
        {
            var timer = new Timer(duration, onComplete, onUpdate, isLooped, useRealTime, autoDestroyOwner);
            timer.Run().Forget();
            return timer;
        }

        /// <summary>
        /// Cancels the timer if there is one.
        /// </summary>
        public static void Cancel(Timer timer)
        {
            timer?.Cancel();
        }

        /// <summary>
        /// Stops the timer; neither callback is called again. Cancelling a finished timer does
        /// nothing.
        /// </summary>
        public void Cancel()
        {
            _isCancelled = true;
        }

        private bool IsDone => _isCompleted || _isCancelled || (_hasAutoDestroyOwner && _autoDestroyOwner == null);

        private float GetTime()
        {
            return _useRealTime ? Time.realtimeSinceStartup : Time.time;
        }

        private async UniTaskVoid Run()
        {
            while (!IsDone)
            {
                await UniTask.NextFrame();
                if (IsDone)
                {
                    return;
                }

                Tick();
            }
        }

        private void Tick()
        {
            var elapsed = GetTime() - _startTime;
            try
            {
                _onUpdate?.Invoke(Math.Min(elapsed, _duration));
                if (elapsed < _duration || IsDone)
                {
                    return;
                }

                if (_isLooped)
                {
                    _startTime = GetTime();
                }
                else
                {
                    _isCompleted = true;
                }

                _onComplete?.Invoke();
            }
            catch (Exception e)
            {
                // As an exception in a behaviour's Update: logged, and the timer goes on.
                Debug.LogError(e.ToString());
            }
        }
    }
}
