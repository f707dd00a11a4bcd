/*
 * Shows a resource icon whose sprite name comes from ResourceDef.ResourceIcons for the context's
 * ResourceType and is loaded from the common UI textures folder. Graying swaps the icon's
 * material.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ResourceDef;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UGUI = UnityEngine.UI;

namespace Hotfix.Game.UI.Common.ItemIcon.Views
{
    [Asset("Assets/Bundles/UI/UICommon/ItemIcon/Prefabs/Views/ResourceIcon.prefab", true)]
    public class IIVResource : ItemIconView
    {
        [Component("IconMask/ImageIcon")] public vFrame.UI.UIImage _imageIcon;

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            // A resource type with no entry returns false and leaves the previous sprite in place.
            if (!global::Hotfix.Common.Constant.ResourceDef.ResourceIcons.TryGetValue(ItemContext.ResourceType, out var spriteName))
            {
                return UniTask.FromResult(false);
            }

            // The table gives only a sprite name; the folder prefix is added here before loading.
            var path = global::Game.Utils.PathUtils.Combine(
                "Assets/Bundles/UI/UICommon/Textures/", spriteName);
            _imageIcon.sprite = this.LoadAsset<Sprite>(path);
            return UniTask.FromResult(true);
        }

        protected override void OnGrayStateChanged(bool state)
        {
            if (state)
            {
                SetGrayMaterial(_imageIcon);
                return;
            }

            ResetMaterial(_imageIcon);
        }

        protected override void OnHandleClick()
        {
            
        }
        
        /// <summary>
        /// Sets the icon material directly; a later gray state change replaces it with the gray or
        /// default material.
        /// </summary>
        public override void SetMaterial(Material material)
        {
            _imageIcon.material = material;
        }
    }
}
