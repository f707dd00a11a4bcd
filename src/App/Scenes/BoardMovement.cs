using Game.Core.Base.Event;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes
{
    /// <summary>
    /// Moves the scene camera over the board: dragging the board pans it, and SetEndCameraPoint
    /// glides it to a point. While enabled, the board is where drags on fixed objects are passed
    /// on to (EventPassOn).
    /// </summary>
    public class BoardMovement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Distance under which a glide counts as arrived.
        /// </summary>
        private const float ArriveDistance = 0.01f;

        private bool _dragEnabled = true;
        private bool _gliding;
        private Vector3 _endPoint;
        private float _glideSpeed;
        private float _defaultOrthographicSize;

        private Camera SceneCamera => GameApp.Instance().SceneCamera;

        private void OnEnable()
        {
            EventPassOn.Receiver = gameObject;
        }

        private void OnDisable()
        {
            if (EventPassOn.Receiver == gameObject)
            {
                EventPassOn.Receiver = null;
            }
        }

        /// <summary>
        /// The zoom of the camera relative to the start: above 1 when zoomed in.
        /// </summary>
        public float GetScale()
        {
            var camera = SceneCamera;
            if (camera == null || camera.orthographicSize <= 0f)
            {
                return 1f;
            }

            if (_defaultOrthographicSize <= 0f)
            {
                _defaultOrthographicSize = camera.orthographicSize;
            }

            return _defaultOrthographicSize / camera.orthographicSize;
        }

        /// <summary>
        /// Turns panning by drag on or off (a guide step may hold the camera still).
        /// </summary>
        public void SetEnabledBroadChanged(bool isEnabled)
        {
            _dragEnabled = isEnabled;
        }

        /// <summary>
        /// Glides the camera to point; speed is the share of the way covered per second, so a
        /// higher speed arrives sooner. The camera keeps its own depth.
        /// </summary>
        public void SetEndCameraPoint(Vector3 point, int speed)
        {
            var camera = SceneCamera;
            if (camera == null)
            {
                return;
            }

            _endPoint = new Vector3(point.x, point.y, camera.transform.position.z);
            _glideSpeed = Mathf.Max(1, speed);
            _gliding = true;
        }

        private void Update()
        {
            if (!_gliding)
            {
                return;
            }

            var camera = SceneCamera;
            if (camera == null)
            {
                _gliding = false;
                return;
            }

            var position = camera.transform.position;
            var next = Vector3.Lerp(position, _endPoint, Mathf.Clamp01(_glideSpeed * Time.deltaTime));
            if (Vector3.Distance(next, _endPoint) <= ArriveDistance)
            {
                next = _endPoint;
                _gliding = false;
            }

            camera.transform.position = next;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A drag by the player takes over from a glide.
            _gliding = false;
        }

        public void OnDrag(PointerEventData eventData)
        {
            var camera = SceneCamera;
            if (!_dragEnabled || camera == null)
            {
                return;
            }

            var current = camera.ScreenToWorldPoint(eventData.position);
            var previous = camera.ScreenToWorldPoint(eventData.position - eventData.delta);
            var offset = current - previous;
            camera.transform.position -= new Vector3(offset.x, offset.y, 0f);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
        }
    }
}
