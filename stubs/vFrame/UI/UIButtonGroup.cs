// Replacement for vFrame's vFrame.UI.UIButtonGroup: tab-like buttons of which one is selected. The buttons are
// the ones added with AddButtonToGroup (at their index) or, until one is added, the direct children in order (a
// child without a UIButton, such as a tab the code binds as a plain object, is clicked through the group).
// Clicking another button, or SelectIndex, selects it and raises onSelectedChanged; setting SelectedIndex only
// moves the selection.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace vFrame.UI
{
    public class UIButtonGroup : UIBehaviour, IPointerClickHandler
    {
        public class SelectedChangedEvent : UnityEvent<int>
        {
        }

        public SelectedChangedEvent onSelectedChanged = new SelectedChangedEvent();

        private readonly List<UIButton> _added = new List<UIButton>();
        private bool _useAdded;
        private int _selectedIndex;

        /// <summary>
        /// An index outside the buttons is refused and the previous selection stays.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set
            {
                var count = GetButtons().Count;
                if (value >= 0 && (count == 0 || value < count))
                {
                    _selectedIndex = value;
                }

                RefreshSelected();
            }
        }

        public void SelectIndex(int index)
        {
            SelectedIndex = index;
            if (_selectedIndex == index)
            {
                onSelectedChanged.Invoke(index);
            }
        }

        public void AddButtonToGroup(Transform button, int index)
        {
            var uiButton = button ? button.GetComponent<UIButton>() : null;
            if (!uiButton || index < 0)
            {
                return;
            }

            _useAdded = true;
            while (_added.Count <= index)
            {
                _added.Add(null);
            }

            _added[index] = uiButton;
            uiButton.Group = this;
            uiButton.Selected = index == _selectedIndex;
        }

        public void ClearButtonList()
        {
            foreach (var button in _added)
            {
                if (button && button.Group == this)
                {
                    button.Group = null;
                }
            }

            _added.Clear();
        }

        internal void OnButtonClicked(UIButton button)
        {
            Select(button.transform);
        }

        /// <summary>
        /// A click on a child that has no UIButton of its own selects that child.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            var child = eventData.pointerEnter ? eventData.pointerEnter.transform : null;
            while (child && child.parent != transform)
            {
                child = child.parent;
            }

            if (child)
            {
                Select(child);
            }
        }

        private void Select(Transform button)
        {
            var index = GetButtons().IndexOf(button);
            if (index >= 0 && index != _selectedIndex)
            {
                SelectIndex(index);
            }
        }

        private List<Transform> GetButtons()
        {
            var buttons = new List<Transform>();
            if (_useAdded)
            {
                foreach (var button in _added)
                {
                    buttons.Add(button ? button.transform : null);
                }

                return buttons;
            }

            for (var i = 0; i < transform.childCount; i++)
            {
                buttons.Add(transform.GetChild(i));
            }

            return buttons;
        }

        private void RefreshSelected()
        {
            var buttons = GetButtons();
            for (var i = 0; i < buttons.Count; i++)
            {
                if (buttons[i] && buttons[i].TryGetComponent<UIButton>(out var button))
                {
                    button.Selected = i == _selectedIndex;
                }
            }
        }
    }
}
