using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Game.Core.Base.Event
{
    /// <summary>
    /// Hands the drags on its object to listeners, e.g. a view that reacts while its scroll view
    /// is dragged.
    /// </summary>
    public class DragEventDispatcher : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class DragEvent : UnityEvent<PointerEventData>
        {
        }

        public DragEvent onBeginDragEvent = new DragEvent();
        public DragEvent onDragEvent = new DragEvent();
        public DragEvent onEndDragEvent = new DragEvent();

        public void OnBeginDrag(PointerEventData eventData)
        {
            onBeginDragEvent.Invoke(eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            onDragEvent.Invoke(eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            onEndDragEvent.Invoke(eventData);
        }
    }
}
