// Replacement for vFrame's vFrame.UI.LongPress: holding the pointer down on the object for half a second
// starts a long press (onStateChanged(true), then onLongPress at once and every 0.1 s while held); releasing
// ends it (onLongPressEnd, onStateChanged(false)). LongPressEnd() ends it without onLongPressEnd.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace vFrame.UI
{
    public class LongPress : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        public class StateChangedEvent : UnityEvent<bool>
        {
        }

        private const float Delay = 0.5f;
        private const float Interval = 0.1f;

        public UnityEvent onLongPress = new UnityEvent();
        public UnityEvent onLongPressEnd = new UnityEvent();
        public StateChangedEvent onStateChanged = new StateChangedEvent();

        private bool _pressed;
        private bool _running;
        private float _pressTime;
        private float _nextTime;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (!IsActive())
            {
                return;
            }

            _pressed = true;
            _pressTime = Time.unscaledTime;
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            _pressed = false;
            if (!_running)
            {
                return;
            }

            _running = false;
            onLongPressEnd.Invoke();
            onStateChanged.Invoke(false);
        }

        public void LongPressEnd()
        {
            _pressed = false;
            if (!_running)
            {
                return;
            }

            _running = false;
            onStateChanged.Invoke(false);
        }

        public void RemoveAllListeners()
        {
            onLongPress.RemoveAllListeners();
            onLongPressEnd.RemoveAllListeners();
            onStateChanged.RemoveAllListeners();
        }

        protected override void OnDisable()
        {
            LongPressEnd();
            base.OnDisable();
        }

        private void Update()
        {
            var now = Time.unscaledTime;
            if (_pressed && !_running && now - _pressTime >= Delay)
            {
                _running = true;
                _nextTime = now + Interval;
                onStateChanged.Invoke(true);
                onLongPress.Invoke();
            }
            else if (_running && now >= _nextTime)
            {
                _nextTime += Interval;
                onLongPress.Invoke();
            }
        }
    }
}
