/*
 * UI view contract adding a UIViewAttribute getter and anchored positioning.
 */
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using UnityEngine;

namespace Hotfix.Engine.UI
{
    public interface IUIView : IObjectView
    {
        UIViewAttribute GetViewAttribute();

        void SetAnchoredPosition(Vector2 position);
    }
}
