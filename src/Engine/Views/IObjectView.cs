/*
 * Object view contract: an AssetAttribute getter, visibility and active toggles, and setters for
 * scale and position, including a local position.
 */
using Hotfix.Engine.Base;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Engine.Views
{
    public interface IObjectView : IView
    {
        AssetAttribute GetAssetAttribute();

        bool IsVisible();
        void SetVisible(bool visible);

        void SetActive(bool active);
        
        void SetScale(Vector3 scale);

        void SetPosition(Vector3 position);

        void SetLocalPosition(Vector3 position);
        
    }
}
