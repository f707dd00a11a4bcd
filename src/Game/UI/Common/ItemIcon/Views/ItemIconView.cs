/*
 * Base for item icon sub-views. It keeps the ItemIconContext from opening, forwards clicks and
 * gray changes to abstract hooks in subclasses, and provides helpers that apply or undo the gray
 * material.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Game.UI.Common.ItemIcon;
using UnityEngine;
using UGUI = UnityEngine.UI;

namespace Hotfix.Game.UI.Common.ItemIcon.Views
{
    public abstract class ItemIconView : UIItem
    {
        protected ItemIconContext ItemContext;
        
        private bool _grayed;

        protected override async UniTask<bool> OnOpen(object context)
        {
            // A context of another type keeps the previously stored ItemContext, which is then
            // refreshed again.
            if (context is ItemIconContext itemIconContext)
            {
                ItemContext = itemIconContext;
            }
            return await Refresh(ItemContext);
        }

        public void SetGray(bool value)
        {
            // _grayed starts false, so SetGray(false) on a fresh view calls no hook. SetGray(true)
            // calls it once, and it is not called again until the value changes.
            if (CompareSetValue(ref _grayed, value)) // 改变状态了
                OnGrayStateChanged(_grayed);
        }
        
        /// <summary>灰状态发生变化</summary>
        protected abstract void OnGrayStateChanged(bool state);
        
        protected virtual string GrayMaterialPath => "Assets/Bundles/UI/UICommon/ItemIcon/Materials/DefaultGrayIconMaterial.mat";

        public void HandleClick()
        {
            OnHandleClick();
        }
        
        /// <summary>处理点击图标</summary>
        protected abstract void OnHandleClick();

        /// <returns>更改了值，返回true</returns>
        protected static bool CompareSetValue<T>(ref T prev, T newValue) where T : System.IComparable<T>
        {
            // The new value is stored whether or not it differs. For bools, going from false to
            // true gives a nonzero comparison and returns true.
            var result = prev.CompareTo(newValue);
            prev = newValue;
            return result != 0;
        }

        protected void SetGrayMaterial(UGUI.Graphic target)
        {
            var materialPath = GrayMaterialPath;
            var material = this.LoadAsset<Material>(materialPath);
            // If the material fails to load, the target keeps its current material.
            if (!material)
                return;
            target.material = material;
        }

        protected static void ResetMaterial(UGUI.Graphic target)
        {
            target.material = target.defaultMaterial;
        }
        
        public abstract void SetMaterial(Material material);
    }
}
