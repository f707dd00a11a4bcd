// Replacement for vFrame's vFrame.Core.Behaviours.AnimationList: the named animation clips an object
// carries (filled like a serialized field; a blank prefab has none).
using System.Collections.Generic;
using UnityEngine;

namespace vFrame.Core.Behaviours
{
    public class AnimationList : MonoBehaviour
    {
        public List<AnimationClip> Animations = new List<AnimationClip>();

        /// <summary>
        /// The clip with the given name, or null.
        /// </summary>
        public AnimationClip GetAnimation(string animationName)
        {
            foreach (var clip in Animations)
            {
                if (clip && clip.name == animationName)
                {
                    return clip;
                }
            }

            return null;
        }
    }
}
