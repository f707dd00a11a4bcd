/*
 * Scene view contract exposing its SceneAttribute.
 */
using Hotfix.Engine.Base;
using Hotfix.Engine.Views.Attributes;

namespace Hotfix.Engine.Views
{
    public interface ISceneView : IView
    {
        SceneAttribute GetSceneAttribute();
    }
}
