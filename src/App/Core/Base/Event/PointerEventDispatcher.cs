using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace Game.Core.Base.Event
{
    /// <summary>
    /// Hands the clicks on its object to listeners.
    /// </summary>
    public class PointerEventDispatcher : MonoBehaviour, IPointerClickHandler
    {
        /// <summary>
        /// A concrete subclass, because Unity does not serialize a field of the generic
        /// UnityEvent&lt;T&gt; type directly.
        /// </summary>
        [Serializable]
        public class PointerEvent : UnityEvent<PointerEventData>
        {
        }

        public PointerEvent onPointerClickEvent = new PointerEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            onPointerClickEvent.Invoke(eventData);
        }

        /// <summary>
        /// Removes only listeners added from code; listeners set in the inspector are not affected.
        /// </summary>
        public void RemoveAllListeners()
        {
            onPointerClickEvent.RemoveAllListeners();
        }
    }
}
