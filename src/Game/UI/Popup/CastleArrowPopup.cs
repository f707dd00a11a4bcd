/*
 * Declares a popup bound to the guide tips prefab that adds no behavior to its base view.
 */
namespace Hotfix.Game.UI.Popup
{
    using Engine.Views.Attributes;
    using Engine.Views;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/GuideTipsPopup.prefab")]
    public class CastleArrowPopup : UIObject
    {
    }
}
