using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes.Board
{
    /// <summary>
    /// Lets the player drag a UI object over the board (a bubble, a spirit, a balloon, a key): the
    /// object follows the pointer, and the begin and end listeners are told; where it was dropped
    /// is read from its position. A listener added twice is kept once, since pooled views add
    /// theirs each time they are reused.
    /// </summary>
    public class UIObjectMovement : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        private readonly List<Action> _beginDragListeners = new List<Action>();
        private readonly List<Action> _endDragListeners = new List<Action>();
        private bool _dragging;
        private Vector3 _grabOffset;

        public void AddBeginDragEvent(Action listener)
        {
            if (listener != null && !_beginDragListeners.Contains(listener))
            {
                _beginDragListeners.Add(listener);
            }
        }

        public void AddEndDragEvent(Action listener)
        {
            if (listener != null && !_endDragListeners.Contains(listener))
            {
                _endDragListeners.Add(listener);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (!enabled)
            {
                return;
            }

            _dragging = true;
            _grabOffset = transform.position - PointerWorldPosition(eventData);
            Notify(_beginDragListeners);
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_dragging)
            {
                FollowPointer(eventData);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (!_dragging)
            {
                return;
            }

            FollowPointer(eventData);
            _dragging = false;
            Notify(_endDragListeners);
        }

        private void FollowPointer(PointerEventData eventData)
        {
            var position = PointerWorldPosition(eventData) + _grabOffset;
            transform.position = new Vector3(position.x, position.y, transform.position.z);
        }

        /// <summary>
        /// The pointer in world space, as seen by the camera that draws the board.
        /// </summary>
        private static Vector3 PointerWorldPosition(PointerEventData eventData)
        {
            var camera = GameApp.Instance().SceneCamera;
            var world = camera != null ? camera.ScreenToWorldPoint(eventData.position) : (Vector3)eventData.position;
            return new Vector3(world.x, world.y, 0f);
        }

        private static void Notify(List<Action> listeners)
        {
            foreach (var listener in listeners.ToArray())
            {
                listener();
            }
        }
    }
}
