/*
 * Places a game object view under a parent Transform.
 */
using Hotfix.Engine.Base;
using UnityEngine;

namespace Hotfix.Engine.Views
{
    public interface IGameObjectView
    {
        void PlaceToParent(Transform parent, bool worldPositionStays = false);
    }
}
