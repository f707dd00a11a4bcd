/*
 * Extension methods for Unity's legacy Animation component. One snaps an animation back to its
 * first frame. Two start a named clip and return a task that completes after the clip's length
 * plus an optional delay.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System;
using System.Threading;

namespace Hotfix.Engine.Base.Extensions.UnityEngine
{
    public static class AnimationExtension
    {
        public static void Reset(this Animation animation)
        {
            animation.Rewind();
            animation.Play();
            // Sample applies the pose at the rewound time zero before Stop, so the object is left
            // posed at the clip's start.
            animation.Sample();
            animation.Stop();
        }

        public static async UniTask PlayUntilFinished(this Animation animation, string name, CancellationToken token,
            float delay = 0f)
        {
            var clip = animation.GetClip(name);
            animation.Play(name);
            // The wait is timed by clip length, not by playback state: a 1.5 s clip with delay 0.5
            // waits 2 s of scaled game time. Cancelling the token ends the wait but does not stop
            // the animation.
            await UniTask.Delay(TimeSpan.FromSeconds(clip.length + delay), false,
                PlayerLoopTiming.Update, token);
        }

        public static async UniTask CrossFadeUntilFinished(this Animation animation, string name,
            CancellationToken token,
            float delay = 0f)
        {
            var clip = animation.GetClip(name);
            animation.CrossFade(name);
            await UniTask.Delay(TimeSpan.FromSeconds(clip.length + delay), false,
                PlayerLoopTiming.Update, token);
        }
    }
}
