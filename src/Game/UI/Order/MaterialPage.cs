/*
 * Lists the player's materials in a scrolling layout group, with an empty-state object when there
 * are none. OnOpen registers the per-item callback once. Each refresh fetches a fresh id array
 * from MaterialModule, sizes the layout to it and forces a rebuild. The layout then calls
 * ItemEnabled for the items it shows, and each item looks up its id by index in that shared array.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Material;
using Hotfix.Game.UI.Common.ItemIcon;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UIItem = Hotfix.Engine.UI.UIItem;

namespace Hotfix.Game.UI.Order
{
    [Asset("Assets/Bundles/UI/UIView/Order/Prefabs/MaterialPage.prefab")]
    public class MaterialPage : UIItem
    {
        readonly MaterialModule _materialModule = GetModule<MaterialModule>();
        [SubView("ImageBG/ScrollView/Viewport/ObjectGroup")]
        public UILayoutGroup<Common.ItemIcon.ItemIcon> MaterialsLayout;

        [GameObject("ImageBG/EmptyContent")]
        public GameObject EmptyContent;

        /// <summary>
        /// Shared between RefreshItem and ItemEnabled; indices from the layout refer to this array.
        /// </summary>
        private int[] _materialList;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            InitLayoutGroup();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            RefreshItem();
            return true;
        }

        void InitLayoutGroup()
        {
            // Registered on open so that every later rebuild reuses the same callback.
            MaterialsLayout.SetItemEnabledAction(ItemEnabled);
        }

        void RefreshItem()
        {
            // The array must be assigned before ForceRebuildItems, because the rebuild triggers
            // ItemEnabled, which indexes into it.
            _materialList = _materialModule.RefreshList();
            EmptyContent.SetActive(_materialList.Length==0);
            MaterialsLayout.ItemCount = _materialList.Length;
            MaterialsLayout.ForceRebuildItems(true);
        }

        async UniTaskVoid ItemEnabled(Common.ItemIcon.ItemIcon item, int index)
        {
            await item.Open();
            var itemDetails = ItemIconContext.FromConfig(ItemIconType.Goods, _materialList[index]);
            await item.Refresh(itemDetails);
            var materialDetails = _materialModule.GetMaterialById(_materialList[index]);
            // The quantity text is the material's current Count, read again each time the item is
            // enabled.
            item.SetQuantityString(materialDetails.Count.ToString());
        }
    }
}
