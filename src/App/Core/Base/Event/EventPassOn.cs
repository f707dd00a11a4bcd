using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Core.Base.Event
{
    /// <summary>
    /// Lets drags on an object that does not move itself (a fixed goods, an artwork) reach what
    /// lies beneath it: while Enable is set, the drag is passed on to the receiver, the object
    /// that handles drags of the whole scene (the board, which pans the camera).
    /// </summary>
    public class EventPassOn : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// The object drags are passed on to; the board sets itself while it is enabled.
        /// </summary>
        public static GameObject Receiver { get; set; }

        public bool Enable { get; set; }

        private bool _passing;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _passing = Enable && Receiver != null && Receiver != gameObject;
            if (_passing)
            {
                ExecuteEvents.Execute(Receiver, eventData, ExecuteEvents.beginDragHandler);
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_passing && Receiver != null)
            {
                ExecuteEvents.Execute(Receiver, eventData, ExecuteEvents.dragHandler);
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_passing && Receiver != null)
            {
                ExecuteEvents.Execute(Receiver, eventData, ExecuteEvents.endDragHandler);
            }

            _passing = false;
        }
    }
}
