// Replacement for vFrame's vFrame.UI.UIButtonGroup: tab-like buttons of which one is selected. The buttons are
// the ones added with AddButtonToGroup (at their index) or, until one is added, the UIButtons of the direct
// children. Clicking another button, or SelectIndex, selects it and raises onSelectedChanged; setting
// SelectedIndex only moves the selection.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace vFrame.UI
{
    public class UIButtonGroup : UIBehaviour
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
            var index = GetButtons().IndexOf(button);
            if (index >= 0 && index != _selectedIndex)
            {
                SelectIndex(index);
            }
        }

        private List<UIButton> GetButtons()
        {
            if (_useAdded)
            {
                return _added;
            }

            var buttons = new List<UIButton>();
            for (var i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).TryGetComponent<UIButton>(out var button))
                {
                    buttons.Add(button);
                }
            }

            return buttons;
        }

        private void RefreshSelected()
        {
            var buttons = GetButtons();
            for (var i = 0; i < buttons.Count; i++)
            {
                if (buttons[i])
                {
                    buttons[i].Selected = i == _selectedIndex;
                }
            }
        }
    }
}
