// Stand-in for the Spine runtime's Unity component (namespace Spine.Unity): holds a blank skeleton and
// advances its animation state every frame while active.
using UnityEngine;

namespace Spine.Unity
{
    public class SkeletonAnimation : MonoBehaviour
    {
        private Skeleton _skeleton;
        private AnimationState _state;

        public Skeleton skeleton => _skeleton ??= new Skeleton(new SkeletonData());

        public AnimationState AnimationState => _state ??= new AnimationState(skeleton.Data);

        private void Update()
        {
            _state?.Update(Time.deltaTime);
        }
    }
}
