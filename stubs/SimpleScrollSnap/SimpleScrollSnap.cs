// Replacement for SimpleScrollSnap: a horizontal page view on the engine stand-in's RectTransforms. Panels
// sit side by side under Content; going to a panel moves Content so that panel is centred and raises
// OnPanelCentered(centeredPanel, selectedPanel).
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace DanielLochner.Assets.SimpleScrollSnap
{
    public class SimpleScrollSnap : MonoBehaviour
    {
        private readonly List<RectTransform> _panels = new List<RectTransform>();
        private RectTransform _content;

        public UnityEvent<int, int> OnPanelCentered { get; } = new UnityEvent<int, int>();

        /// <summary>The parent of the panels ("Viewport/Content", made when missing).</summary>
        public RectTransform Content
        {
            get
            {
                if (_content == null)
                {
                    _content = transform.Find("Viewport/Content") as RectTransform;
                }
                if (_content == null)
                {
                    _content = new GameObject("Content", typeof(RectTransform)).GetComponent<RectTransform>();
                    _content.SetParent(transform, false);
                }
                return _content;
            }
        }

        public int NumberOfPanels
        {
            get
            {
                // Panels destroyed, moved away or hidden (recycled) no longer count.
                _panels.RemoveAll(p => p == null || p.parent != Content || !p.gameObject.activeSelf);
                return _panels.Count;
            }
        }

        public int CenteredPanel { get; private set; }

        /// <summary>Puts the panel under Content at this index; the first panel, or a focused one, is centred.</summary>
        public void Add(RectTransform panel, int index, bool focus = false)
        {
            if (panel.parent != Content)
            {
                panel.SetParent(Content, false);
            }
            _panels.Remove(panel);
            index = Mathf.Clamp(index, 0, NumberOfPanels);
            _panels.Insert(index, panel);
            panel.SetSiblingIndex(index);
            if (focus || _panels.Count == 1)
            {
                GoToPanel(index);
                return;
            }
            if (index <= CenteredPanel)
            {
                CenteredPanel++;
            }
            Layout();
        }

        public void GoToPanel(int panelNumber)
        {
            CenteredPanel = Mathf.Clamp(panelNumber, 0, Mathf.Max(NumberOfPanels - 1, 0));
            Layout();
            OnPanelCentered.Invoke(CenteredPanel, CenteredPanel);
        }

        private void Layout()
        {
            var rect = transform as RectTransform;
            var width = rect != null ? rect.sizeDelta.x : 0f;
            for (var i = 0; i < _panels.Count; i++)
            {
                _panels[i].anchoredPosition = new Vector2(i * width, 0f);
            }
            Content.anchoredPosition = new Vector2(-CenteredPanel * width, 0f);
        }
    }
}
