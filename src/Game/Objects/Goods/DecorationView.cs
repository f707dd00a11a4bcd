/*
 * Sprite decoration attached to a goods view; SetMaterial swaps its renderer's material for the
 * one mapped to a GoodsMaterialType.
 */
using Cysharp.Threading.Tasks;
using Game.Utils;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using UnityEngine;
using GameObject = Hotfix.Engine.UI.Attributes.GameObjectAttribute;

namespace Hotfix.Game.Objects.Goods
{
    public class DecorationView:GameObjectView
    {
        [Component("/")]
        public SpriteRenderer Renderer;

        public void SetMaterial(GoodsMaterialType type)
        {
            var materialPath = GoodsDef.GoodsMaterials[type];
            var fullPath = PathUtils.Combine("Assets/Bundles/Objects/Goods/Materials/", materialPath);
            var material = LoadAsset<Material>(fullPath);
            // Assigning sharedMaterial uses the loaded asset directly instead of creating a
            // per-renderer material copy.
            Renderer.sharedMaterial = material;
        }
    }
}
