// Replacement for vFrame's vFrame.UI.UIButton: a uGUI Button with a Selected state; a click on a button of a
// UIButtonGroup also selects it in the group (before the button's own onClick runs).
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace vFrame.UI
{
    public class UIButton : Button
    {
        internal UIButtonGroup Group;

        public bool Selected { get; set; }

        public override void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable())
            {
                var group = Group;
                if (!group && transform.parent)
                {
                    transform.parent.TryGetComponent(out group);
                }

                if (group)
                {
                    group.OnButtonClicked(this);
                }
            }

            base.OnPointerClick(eventData);
        }
    }
}
