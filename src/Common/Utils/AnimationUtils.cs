/*
 * Drives legacy Unity Animation components on a transform: playing, resetting, jumping to the last
 * frame, freezing at a set progress, swapping the default clip and awaiting a panel's close clip.
 * Methods with isOnlyPlaySelf act on the transform's own Animation when it is true. When it is
 * false they act on every Animation from GetComponentsInChildren, the transform's own included.
 * ResetThenPlayByName chains the others in a fixed order (clip first, then reset, then play), so
 * Play starts the newly chosen clip.
 */
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using UnityEngine;
using vFrame.Core.Behaviours;
using vFrame.Core.Loggers;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Common.Utils
{
    public static class AnimationUtils
    {
        /// <summary>
        /// Key looked up in the panel's AnimationList to find its close clip.
        /// </summary>
        private const string _closePanelAnimationName = "CloseAnimation";

        /// <summary>
        /// Only states that are currently playing jump to their last frame through normalizedTime
        /// 1; idle states stay as they are.
        /// </summary>
        private static void PlayToEnd(Animation animation)
        {
            if (null == animation)
            {
                return;
            }

            foreach (AnimationState anim in animation)
            {
                if (animation.IsPlaying(anim.name))
                {
                    anim.normalizedTime = 1;
                }
            }
        }

        public static void PlayToEnd(Transform transform, bool isOnlyPlaySelf = true)
        {
            if (isOnlyPlaySelf)
            {
                Animation animation = transform.GetComponent<Animation>();
                if (animation != null)
                {
                    PlayToEnd(animation);
                }
            }
            else
            {
                // Without includeInactive, components on inactive descendants are not returned.
                Animation[] animations = transform.GetComponentsInChildren<Animation>();
                foreach (Animation anim in animations)
                {
                    PlayToEnd(anim);
                }
            }
        }

        public static void Play(Transform transform, bool isOnlyPlaySelf = true)
        {
            if (isOnlyPlaySelf)
            {
                Animation animation = transform.GetComponent<Animation>();
                if (animation != null)
                {
                    animation.Play();
                }
            }
            else
            {
                Animation[] animations = transform.GetComponentsInChildren<Animation>();
                foreach (Animation anim in animations)
                {
                    anim.Play();
                }
            }
        }

        public static void Reset(Transform transform, bool isOnlyPlaySelf = true)
        {
            if (isOnlyPlaySelf)
            {
                Animation animation = transform.GetComponent<Animation>();
                if (animation != null)
                {
                    animation.Reset();
                }
            }
            else
            {
                Animation[] animations = transform.GetComponentsInChildren<Animation>();
                foreach (Animation anim in animations)
                {
                    anim.Reset();
                }
            }
        }
        /// <summary>
        /// Both steps use the same scope, and each Animation is reset before it is played.
        /// </summary>
        public static void ResetAndPlay(Transform transform, bool isOnlyPlaySelf = true)
        {
            Reset(transform, isOnlyPlaySelf);
            Play(transform, isOnlyPlaySelf);
        }

        /// <summary>
        /// Holds the default clip at a fixed point: Play activates its state, normalizedTime sets
        /// the point and speed 0 keeps it there, so a value of 0.5 freezes it halfway.
        /// </summary>
        public static void SetAnimationProgress(Transform transform,float value)
        {
            var anim = transform.GetComponent<Animation>();
            if (null == anim)
            {
                return;
            }

            anim.Play();
            var animState = anim[anim.clip.name];
            animState.normalizedTime = value;
            animState.speed = 0;
        }

        /// <summary>
        /// A missing component or a missing clip logs an error and leaves the default clip
        /// unchanged.
        /// </summary>
        public static void SetAnimationClip(Transform transform, string name)
        {
            var anim = transform.GetComponent<Animation>();
            var clip = null == anim ? null : anim.GetClip(name);
            if (null == anim || null == clip)
            {
                Logger.Error(LogTagDef.View, "Animation clip not found: {0}", name);
                return;
            }

            anim.clip = clip;
        }

        /// <summary>
        /// If the named clip is not found, the reset and play still run on whichever clip was
        /// already the default.
        /// </summary>
        public static void ResetThenPlayByName(this Transform transform, string name, bool isOnlyPlaySelf = true)
        {
            SetAnimationClip(transform, name);
            ResetAndPlay(transform, isOnlyPlaySelf);
        }

        public static void StopAnimation(Transform transform)
        {
            var anim = transform.GetComponent<Animation>();
            if (null == anim)
            {
                return;
            }

            anim.Stop();
        }

        /// <summary>
        /// Sets the time to the clip length and Sample applies that pose at once; disabling the
        /// state then stops it advancing, so the last frame stays shown.
        /// </summary>
        public static void ResetToEnd(Transform transform)
        {
            var animation = transform.GetComponent<Animation>();
            if (null == animation.clip)
            {
                return;
            }

            var state = animation[animation.clip.name];
            animation.Play();
            state.time = state.length;
            animation.Sample();
            state.enabled = false;
        }

        /// <summary>
        /// Completes at once without playing when the transform, its Animation, its AnimationList
        /// or the close clip is missing.
        /// </summary>
        public static async UniTask PlayPanelCloseAnimation(Transform transform, System.Threading.CancellationToken token, float delay = 0)
        {
            if (transform == null)
            {
                return;
            }

            var animation = transform.GetComponent<Animation>();
            var list = transform.GetComponent<AnimationList>();
            if (animation == null || list == null)
            {
                return;
            }

            var clip = list.GetAnimation(_closePanelAnimationName);
            if (clip == null)
            {
                return;
            }

            await animation.PlayUntilFinished(clip.name, token, delay);
        }
    }
}
