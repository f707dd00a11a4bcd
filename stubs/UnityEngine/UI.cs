// Stand-in for Unity's UnityEngine.UI (uGUI): graphics, selectables, toggles, sliders, scroll rects, input fields,
// layout components and their events. Values are kept and events raised; nothing is drawn or laid out.
// Also holds EventPropagation, which is not stock Unity: the game's component that passes pointer events on to a
// target object (see its comment).
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public enum TextAnchor
    {
        UpperLeft = 0,
        UpperCenter = 1,
        UpperRight = 2,
        MiddleLeft = 3,
        MiddleCenter = 4,
        MiddleRight = 5,
        LowerLeft = 6,
        LowerCenter = 7,
        LowerRight = 8,
    }

    public class RectOffset
    {
        public RectOffset()
        {
        }

        public RectOffset(int left, int right, int top, int bottom)
        {
            this.left = left;
            this.right = right;
            this.top = top;
            this.bottom = bottom;
        }

        public int left { get; set; }
        public int right { get; set; }
        public int top { get; set; }
        public int bottom { get; set; }
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        private static Material s_DefaultMaterial;
        private Material m_Material;
        private Color m_Color = Color.white;

        public static Material defaultGraphicMaterial => s_DefaultMaterial ?? (s_DefaultMaterial = new Material { name = "Default UI Material" });

        public virtual Material defaultMaterial => defaultGraphicMaterial;

        public virtual Material material
        {
            get { return m_Material ?? defaultMaterial; }
            set { m_Material = value; }
        }

        public virtual Color color
        {
            get { return m_Color; }
            set { m_Color = value; }
        }

        public virtual bool raycastTarget { get; set; } = true;

        public RectTransform rectTransform
        {
            get
            {
                if (!(transform is RectTransform))
                {
                    gameObject.AddComponent<RectTransform>();
                }
                return (RectTransform)transform;
            }
        }

        public virtual void SetNativeSize()
        {
        }
    }

    public class Text : Graphic
    {
        private string m_Text = string.Empty;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? string.Empty; }
        }

        public int fontSize { get; set; } = 14;
    }

    public class Image : Graphic
    {
        private float m_FillAmount = 1f;

        public virtual Sprite sprite { get; set; }
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        // Sizes the object to its sprite's size.
        public override void SetNativeSize()
        {
            // Sets only sizeDelta here, unlike Unity, which also sets anchorMax to anchorMin so
            // the anchors add no stretch to the size.
            if (sprite != null)
            {
                rectTransform.sizeDelta = sprite.rect.size;
            }
        }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler
    {
        private bool m_Interactable = true;
        private Graphic m_TargetGraphic;

        // On a placeholder, the Image on the control's own object, as uGUI's default controls are made.
        public Graphic targetGraphic
        {
            get
            {
                if (m_TargetGraphic == null && gameObject.m_Placeholder)
                {
                    m_TargetGraphic = gameObject.GetComponent<Image>();
                }
                return m_TargetGraphic;
            }
            set { m_TargetGraphic = value; }
        }
        public Image image
        {
            get { return targetGraphic as Image; }
            set { targetGraphic = value; }
        }

        public virtual bool interactable
        {
            get { return m_Interactable; }
            set { m_Interactable = value; }
        }

        // Interactable unless switched off here or by a CanvasGroup above.
        public virtual bool IsInteractable()
        {
            if (!m_Interactable)
            {
                return false;
            }
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.gameObject.GetComponentNoAdd(typeof(CanvasGroup)) as CanvasGroup;
                if (group != null && group.enabled)
                {
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Empty in this stub; Unity's Selectable selects the object on a left press and shows the
        /// pressed state.
        /// </summary>
        public virtual void OnPointerDown(PointerEventData eventData)
        {
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            onClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool m_IsOn;
        private ToggleGroup m_Group;

        public ToggleEvent onValueChanged { get; set; } = new ToggleEvent();

        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group?.UnregisterToggle(this);
                m_Group = value;
                if (value != null)
                {
                    value.RegisterToggle(this);
                    if (m_IsOn && IsActive())
                    {
                        value.NotifyToggleOn(this);
                    }
                }
            }
        }

        public bool isOn
        {
            get { return m_IsOn; }
            set { Set(value, true); }
        }

        public void SetIsOnWithoutNotify(bool value)
        {
            Set(value, false);
        }

        private void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value)
            {
                return;
            }
            m_IsOn = value;
            if (m_Group != null && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(m_IsOn);
            }
        }

        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive() || !IsInteractable())
            {
                return;
            }
            isOn = !isOn;
        }

        protected override void OnDestroy()
        {
            m_Group?.UnregisterToggle(this);
            base.OnDestroy();
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        private readonly List<Toggle> m_Toggles = new List<Toggle>();

        public bool allowSwitchOff { get; set; }

        public void RegisterToggle(Toggle toggle)
        {
            if (!m_Toggles.Contains(toggle))
            {
                m_Toggles.Add(toggle);
            }
        }

        public void UnregisterToggle(Toggle toggle)
        {
            m_Toggles.Remove(toggle);
        }

        public void NotifyToggleOn(Toggle toggle, bool sendCallback = true)
        {
            // No check here that the toggle is registered; Unity throws an ArgumentException for a
            // toggle outside the group.
            foreach (var t in m_Toggles.ToArray())
            {
                if (t != toggle)
                {
                    if (sendCallback)
                    {
                        t.isOn = false;
                    }
                    else
                    {
                        t.SetIsOnWithoutNotify(false);
                    }
                }
            }
        }

        public bool AnyTogglesOn()
        {
            return m_Toggles.Exists(t => t.isOn);
        }

        public IEnumerable<Toggle> ActiveToggles()
        {
            return m_Toggles.FindAll(t => t.isOn);
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float m_Value;
        private float m_MinValue;
        private float m_MaxValue = 1f;

        public SliderEvent onValueChanged { get; set; } = new SliderEvent();
        public bool wholeNumbers { get; set; }

        public float minValue
        {
            get { return m_MinValue; }
            set
            {
                m_MinValue = value;
                Set(m_Value, true);
            }
        }

        public float maxValue
        {
            get { return m_MaxValue; }
            set
            {
                m_MaxValue = value;
                Set(m_Value, true);
            }
        }

        public virtual float value
        {
            get { return wholeNumbers ? Mathf.Round(m_Value) : m_Value; }
            set { Set(value, true); }
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Math.Min(m_MinValue, m_MaxValue), Math.Max(m_MinValue, m_MaxValue));
            if (wholeNumbers)
            {
                v = Mathf.Round(v);
            }
            if (m_Value == v)
            {
                return;
            }
            m_Value = v;
            if (sendCallback)
            {
                onValueChanged.Invoke(v);
            }
        }
    }

    // Keeps the scroll position as normalized values; dragging moves it by the drag's delta over the content size.
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private Vector2 m_Normalized = new Vector2(0f, 1f);

        public RectTransform content { get; set; }
        public RectTransform viewport { get; set; }
        public bool horizontal { get; set; } = true;
        public bool vertical { get; set; } = true;
        public ScrollRectEvent onValueChanged { get; set; } = new ScrollRectEvent();

        public Vector2 normalizedPosition
        {
            get { return m_Normalized; }
            set { SetNormalized(value); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_Normalized.x; }
            set { SetNormalized(new Vector2(value, m_Normalized.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_Normalized.y; }
            set { SetNormalized(new Vector2(m_Normalized.x, value)); }
        }

        private void SetNormalized(Vector2 value)
        {
            if (m_Normalized == value)
            {
                return;
            }
            m_Normalized = value;
            onValueChanged.Invoke(value);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!IsActive())
            {
                return;
            }
            var size = content != null ? content.rect.size : new Vector2(Screen.width, Screen.height);
            var n = m_Normalized;
            if (horizontal && size.x > 0f)
            {
                n.x = Mathf.Clamp01(n.x - eventData.delta.x / size.x);
            }
            if (vertical && size.y > 0f)
            {
                n.y = Mathf.Clamp01(n.y - eventData.delta.y / size.y);
            }
            SetNormalized(n);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
        }
    }

    public class InputField : Selectable
    {
        public class SubmitEvent : UnityEvent<string>
        {
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        private string m_Text = string.Empty;

        /// <summary>
        /// Never raised in this stub; Unity raises it when editing of the field ends.
        /// </summary>
        public SubmitEvent onEndEdit { get; set; } = new SubmitEvent();
        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public Text textComponent { get; set; }
        public string text
        {
            get { return m_Text; }
            set { Set(value, true); }
        }

        public void SetTextWithoutNotify(string input)
        {
            Set(input, false);
        }

        private void Set(string value, bool sendCallback)
        {
            value = value ?? string.Empty;
            if (m_Text == value)
            {
                return;
            }
            m_Text = value;
            if (textComponent != null)
            {
                textComponent.text = value;
            }
            if (sendCallback)
            {
                onValueChanged.Invoke(value);
            }
        }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class GridLayoutGroup : LayoutGroup
    {
        public Vector2 cellSize { get; set; } = new Vector2(100f, 100f);
        public Vector2 spacing { get; set; }
    }

    public class ContentSizeFitter : UIBehaviour
    {
    }

    // Layout is not computed in this stand-in: rebuilding does nothing.
    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot)
        {
        }
    }

    public class RectMask2D : UIBehaviour
    {
        public Vector2Int softness { get; set; }
    }

    // Not stock Unity (the game's own component in this namespace): pointer down/up/click on this object are
    // passed on to Target, so a copy of a UI element (the guide's highlighted copy) works like the original.
    public class EventPropagation : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
    {
        public GameObject Target;

        public void OnPointerDown(PointerEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(Target, eventData, ExecuteEvents.pointerDownHandler);
        }

        public void OnPointerUp(PointerEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(Target, eventData, ExecuteEvents.pointerUpHandler);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            ExecuteEvents.ExecuteHierarchy(Target, eventData, ExecuteEvents.pointerClickHandler);
        }
    }
}
