using Game.Constant;
using UnityEngine;

namespace Game.Scenes
{
    /// <summary>
    /// Sits on a goods' content and reports the end of its clips that the board waits for: when the
    /// "Disappear" clip has played out, OnGoodsDisappear is raised with the goods' entity id, and
    /// the board recycles the view.
    /// </summary>
    public class GoodsEventHandler : MonoBehaviour
    {
        private const string DisappearClip = "Disappear";

        public ulong EntityId;

        private Animation _animation;
        private bool _disappearing;

        private void Awake()
        {
            _animation = GetComponent<Animation>();
        }

        private void Update()
        {
            if (_animation == null)
            {
                return;
            }

            var playing = _animation.IsPlaying(DisappearClip);
            if (_disappearing && !playing)
            {
                GameApp.Instance().GetEventDispatcher().DispatchEvent((int)SysEventIdDef.OnGoodsDisappear, EntityId);
            }

            _disappearing = playing;
        }
    }
}
