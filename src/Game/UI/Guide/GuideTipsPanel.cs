/*
 * Reuses the arrow tip behavior unchanged, with a different prefab asset.
 */
using Hotfix.Engine.Views.Attributes;
using UnityEngine;

namespace Hotfix.Game.UI.Guide
{
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideTipsPanel.prefab")]
    public class GuideTipsPanel : GuideTipsArrow
    {
    }
}
