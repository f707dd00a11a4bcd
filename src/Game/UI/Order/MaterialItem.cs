/*
 * Shows one order material as an icon plus an "owned/required" count. OnRefresh takes the
 * OrderMaterial from its context and UpdateView reads current stock from MaterialModule. Because
 * stock is read on each refresh, refreshing again updates the count. SetIconGray swaps the icon's
 * render material between a loaded gray material and the graphic's default.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.Modules.Order;
using UnityEngine;
using UnityEngine.UI;
using vFrame.UI;
using Graphic = UnityEngine.UI.Graphic;
using UIItem = Hotfix.Engine.UI.UIItem;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/MaterialItem.prefab")]
    public class MaterialItem : UIItem
    {
        private OrderMaterial _orderMaterial;
        readonly MaterialModule _materialModule = GetModule<MaterialModule>();

        [Component("ImageIcon")] 
        public UIImage ImageIcon;
        [Component("TextNumber")] 
        public UIText TextNumber;
        /// <summary>
        /// Virtual so subclasses can point the gray effect at another material asset.
        /// </summary>
        protected virtual string GrayMaterialPath { get; } = @"Assets/Bundles/UI/UICommon/ItemIcon/Materials/DefaultGrayIconMaterial.mat";

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }
     

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // The context is expected to be an OrderMaterial, and it replaces the previous one on
            // every refresh.
            _orderMaterial = context as OrderMaterial;
            UpdateView();
            return true;
        }

        void UpdateView()
        {
            var goodsPath = GoodsUtils.GetGoodsResourcesPath(_orderMaterial.GoodsId);
            var itemSprite = LoadAsset<Sprite>(goodsPath);
            ImageIcon.sprite = itemSprite;
            // A material with no stock record counts as 0 owned.
            var currentMaterial = _materialModule.GetMaterialById(_orderMaterial.GoodsId)?.Count ?? 0;
            // The required number is white when stock covers it and red otherwise; owning 3 of 5
            // gives "3/<color=#FF0000>5</color>".
            var colorString = currentMaterial >= _orderMaterial.GoodsNumber ? "ffffff" : "FF0000";
            var content = $"{currentMaterial}/<color=#{colorString}>{_orderMaterial.GoodsNumber}</color>";
            TextNumber.text = content;
        }

        public void SetIconGray(bool isGray)
        {
            if (isGray)
            {
                SetGrayMaterial(ImageIcon);
            }
            else
            {
                ResetMaterial(ImageIcon);
            }
        }

        void SetGrayMaterial(Graphic target)
        {
            var path = GrayMaterialPath;
            var grayMaterial = LoadAsset<Material>(path);
            // A failed load yields a Unity null, and the icon then keeps whatever material it
            // already had.
            if (!grayMaterial)
            {
                return;
            }
            target.material = grayMaterial;
        }

        protected static void ResetMaterial(Graphic target)
        {
            // Assigning the graphic's defaultMaterial undoes a previous gray material.
            target.material = target.defaultMaterial;
        }
    }
}
