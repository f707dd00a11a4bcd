using UnityEngine;

namespace Game.Core.Base.Particle
{
    /// <summary>
    /// A burst of particles that fly from this object to a target position (resources flying to
    /// their counter): the burst takes Duration seconds to arrive and is gone then. Nothing is
    /// drawn here; the burst is its count and its position on the way.
    /// </summary>
    public class ParticleMove : MonoBehaviour
    {
        public float Duration = 0.8f;

        private int _count;
        private Vector3 _start;
        private Vector3 _target;
        private Vector3 _position;
        private float _elapsed;

        public void Play(Vector3 position, int emitCount)
        {
            _start = transform.position;
            _position = _start;
            _target = position;
            _elapsed = 0f;
            _count = emitCount;
        }

        private void Update()
        {
            if (_count <= 0)
            {
                return;
            }

            _elapsed += Time.deltaTime;
            if (_elapsed >= Duration)
            {
                _count = 0;
                _position = _target;
                return;
            }

            _position = Vector3.Lerp(_start, _target, _elapsed / Duration);
        }
    }
}
