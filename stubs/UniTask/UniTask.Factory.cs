// Replacement for UniTask: completed tasks, time and frame waits. Waits are checked once a frame from
// the engine stand-in's loop (EngineLoop.OnFrame); a cancelled token ends them with
// OperationCanceledException.
using System;
using System.Threading;
using UnityEngine;

namespace Cysharp.Threading.Tasks
{
    public enum PlayerLoopTiming
    {
        Update
    }

    public readonly partial struct UniTask
    {
        public static readonly UniTask CompletedTask = default;

        public static UniTask<T> FromResult<T>(T value)
        {
            return new UniTask<T>(value);
        }

        public static UniTask Delay(int millisecondsDelay, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            return Delay(TimeSpan.FromMilliseconds(millisecondsDelay), ignoreTimeScale, delayTiming, cancellationToken);
        }

        /// <summary>Waits by the loop's game time, or by its real time when ignoreTimeScale is set.</summary>
        public static UniTask Delay(TimeSpan delayTimeSpan, bool ignoreTimeScale = false,
            PlayerLoopTiming delayTiming = PlayerLoopTiming.Update, CancellationToken cancellationToken = default)
        {
            var seconds = (float)delayTimeSpan.TotalSeconds;
            var start = Now(ignoreTimeScale);
            return Wait(cancellationToken, () => Now(ignoreTimeScale) - start >= seconds);
        }

        public static UniTask DelayFrame(int delayFrameCount, PlayerLoopTiming delayTiming = PlayerLoopTiming.Update,
            CancellationToken cancellationToken = default)
        {
            // The delayTiming argument is ignored here, and every wait is checked from
            // UniTaskLoop. UniTask runs the wait at the player loop timing it is given.
            var end = Time.frameCount + delayFrameCount;
            return Wait(cancellationToken, () => Time.frameCount >= end);
        }

        public static UniTask NextFrame(CancellationToken cancellationToken = default)
        {
            return DelayFrame(1, PlayerLoopTiming.Update, cancellationToken);
        }

        /// <summary>Completes when the loop runs its posted actions at the end of the frame.</summary>
        public static UniTask WaitForEndOfFrame(CancellationToken cancellationToken = default)
        {
            var promise = new UniTaskPromise();
            if (cancellationToken.IsCancellationRequested)
            {
                promise.TrySetCanceled(cancellationToken);
                return new UniTask(promise);
            }
            EngineLoop.Post(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                }
                else
                {
                    promise.TrySetResult();
                }
            });
            return new UniTask(promise);
        }

        private static float Now(bool realTime)
        {
            return realTime ? Time.realtimeSinceStartup : Time.time;
        }

        private static UniTask Wait(CancellationToken cancellationToken, Func<bool> done)
        {
            var promise = new UniTaskPromise();
            if (cancellationToken.IsCancellationRequested)
            {
                promise.TrySetCanceled(cancellationToken);
                return new UniTask(promise);
            }
            UniTaskLoop.Add(() =>
            {
                if (cancellationToken.IsCancellationRequested)
                {
                    promise.TrySetCanceled(cancellationToken);
                    return true;
                }
                if (!done())
                {
                    return false;
                }
                promise.TrySetResult();
                return true;
            });
            return new UniTask(promise);
        }
    }
}
