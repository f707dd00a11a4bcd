/*
 * UI item view that can be placed under a parent Transform.
 */
using UnityEngine;

namespace Hotfix.Engine.UI
{
    public interface IUIItem : IUIView
    {
        void PlaceToParent(Transform parent);
    }
}
