using Game.Constant;
using Game.Scenes.Tiles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes
{
    /// <summary>
    /// Input and placement of one goods on the board. A tap raises OnGoodsClick. A movable goods
    /// follows a drag: GoodsViewMovingBegin when it starts, GoodsViewMoving each time it comes
    /// over another tile (the last one before the end is the tile it is dropped on), and
    /// GoodsViewMovingEnd when it is let go; the goods module decides what the drop does and sends
    /// the goods to its tile with Push. Push slides it there and raises OnGoodsMovingComplete.
    /// Positions are in the parent's (the goods layer's) space, where a goods stands on its tile's
    /// origin.
    /// </summary>
    public class GoodsMovement : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler,
        IEndDragHandler
    {
        /// <summary>
        /// Seconds a push takes to reach its tile.
        /// </summary>
        private const float PushDuration = 0.15f;

        public ulong EntityId;

        /// <summary>
        /// Whether a drag moves this goods; a fixed one passes drags on (EventPassOn).
        /// </summary>
        public bool movable = true;

        private bool _dragging;
        private Vector3 _grabOffset;
        private Vector2Int _movingLocation;

        private bool _pushing;
        private Vector3 _pushFrom;
        private Vector3 _pushTo;
        private float _pushElapsed;

        public void SetTilePosition(Vector2Int location)
        {
            _pushing = false;
            transform.localPosition = TilesUtils.GetTileOrigin(location);
        }

        /// <summary>
        /// Slides the goods to the tile and tells the board when it is there.
        /// </summary>
        public void Push(Vector2Int location)
        {
            _dragging = false;
            _pushFrom = transform.localPosition;
            _pushTo = TilesUtils.GetTileOrigin(location);
            _pushElapsed = 0f;
            _pushing = true;
        }

        private void Update()
        {
            if (!_pushing)
            {
                return;
            }

            _pushElapsed += Time.deltaTime;
            var t = Mathf.Clamp01(_pushElapsed / PushDuration);
            transform.localPosition = Vector3.Lerp(_pushFrom, _pushTo, t);
            if (t >= 1f)
            {
                _pushing = false;
                Dispatch(SysEventIdDef.OnGoodsMovingComplete, EntityId);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_dragging || eventData.dragging)
            {
                return;
            }

            Dispatch(SysEventIdDef.OnGoodsClick, EntityId);
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!enabled || !movable)
            {
                return;
            }

            _dragging = true;
            _pushing = false;
            _grabOffset = transform.localPosition - PointerLocalPosition(eventData, transform.parent);
            _movingLocation = LocationOf(transform.localPosition);
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.GoodsViewMovingBegin,
                new GoodsViewMovingContext(EntityId, _movingLocation));
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            FollowPointer(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            FollowPointer(eventData);
            _dragging = false;
            Dispatch(EventIdDef.GoodsViewMovingEnd, EntityId);
        }

        private void FollowPointer(PointerEventData eventData)
        {
            var position = PointerLocalPosition(eventData, transform.parent) + _grabOffset;
            transform.localPosition = new Vector3(position.x, position.y, transform.localPosition.z);
            var location = LocationOf(transform.localPosition);
            if (location == _movingLocation)
            {
                return;
            }

            _movingLocation = location;
            GameApp.Instance().GetEventDispatcher().DispatchEvent((int)EventIdDef.GoodsViewMoving,
                new GoodsViewMovingContext(EntityId, location));
        }

        /// <summary>
        /// The tile under the goods: the one whose centre is nearest to the goods' own centre.
        /// </summary>
        private static Vector2Int LocationOf(Vector3 localPosition)
        {
            var centerOffset = TilesUtils.GetTileCenter(Vector2Int.zero) - TilesUtils.GetTileOrigin(Vector2Int.zero);
            return TilesUtils.PositionToTileLocation((Vector2)localPosition + centerOffset);
        }

        /// <summary>
        /// The pointer's position in the given layer's space (the goods layer).
        /// </summary>
        internal static Vector3 PointerLocalPosition(PointerEventData eventData, Transform layer)
        {
            var camera = GameApp.Instance().SceneCamera;
            Vector3 world = camera != null
                ? camera.ScreenToWorldPoint(eventData.position)
                : (Vector3)eventData.position;
            var local = layer != null ? layer.InverseTransformPoint(world) : world;
            return new Vector3(local.x, local.y, 0f);
        }

        private static void Dispatch(System.Enum eventId, ulong entityId)
        {
            GameApp.Instance().GetEventDispatcher().DispatchEvent(eventId, entityId);
        }
    }
}
