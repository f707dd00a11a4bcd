/*
 * Shows an icon loaded straight from the context's IconPath, with no offset or scale. Graying
 * switches the icon between the gray material and the graphic's default material.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UGUI = UnityEngine.UI;

namespace Hotfix.Game.UI.Common.ItemIcon.Views
{
    [Asset("Assets/Bundles/UI/UICommon/ItemIcon/Prefabs/Views/SimpleIcon.prefab", true)]
    public class IIVSimple : ItemIconView
    {
        [Component("IconMask/ImageIcon")] public vFrame.UI.UIImage _imageIcon;

        protected override UniTask<bool> OnRefresh(object context = null)
        {
            // IconPath is used as a full asset path with no folder prefix, unlike the paths in the
            // resource view and the goods entity view.
            _imageIcon.sprite = this.LoadAsset<Sprite>(ItemContext.IconPath);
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

        public override void SetMaterial(global::UnityEngine.Material material)
        {
            _imageIcon.material = material;
        }
    }
}
