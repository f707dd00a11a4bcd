/*
 * Declares a popup bound to the craftsmen mark prefab, adding no behavior to its base view.
 */
namespace Hotfix.Game.UI.Popup
{
    using Cysharp.Threading.Tasks;
    using Engine.Views.Attributes;
    using Engine.Views;

    [Asset("Assets/Bundles/UI/UIView/Popup/Prefabs/CraftsmenMarkPopup.prefab")]
    public class CraftsmenMarkPopup : UIObject
    {
    }
}
