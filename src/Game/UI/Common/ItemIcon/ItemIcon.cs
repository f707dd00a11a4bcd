/*
 * Shows one item slot. The context's ItemType picks a sub-view type from ViewTypeMap, and that
 * sub-view is created asynchronously inside the Container object and draws the icon itself. This
 * class keeps the background, quantity text, selection frame and click routing. Every open,
 * refresh and close goes through Reset, which recycles the current sub-view and bumps a load
 * counter, so a sub-view whose creation finishes after a newer refresh is thrown away.
 * ItemIconContext describes what to show and is built by factory methods for a plain path, a live
 * entity, a config id or a resource type.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.EntityDef;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.ItemIcon.Views;
using UnityEngine;
using UnityEngine.UI;
using UGUI = UnityEngine.UI;

namespace Hotfix.Game.UI.Common.ItemIcon
{
    [Asset("Assets/Bundles/UI/UICommon/ItemIcon/Prefabs/ItemIcon.prefab", true)]
    public class ItemIcon : UIItem
    {
        /// <summary>
        /// An ItemType missing from this map gets no sub-view, and since UpdateFromContext returns
        /// early, the slot shows no icon and no quantity.
        /// </summary>
        private static readonly Dictionary<ItemIconType, Type> ViewTypeMap = new Dictionary<ItemIconType, Type>()
        {
            {ItemIconType.Undefined, typeof (IIVSimple)},
            {ItemIconType.Goods, typeof (IIVGoods)},
            {ItemIconType.Resource, typeof (IIVResource)},
        };
        
        private ItemIconView _viewInst;
        private bool _grayed;
        private ItemIconContext _itemContext;
        /// <summary>
        /// Incremented by every Reset; an async load compares it with the value it captured to tell
        /// whether it is still current.
        /// </summary>
        private int _loadVersion;
        
        [Component("ImageBG")] public vFrame.UI.UIImage ImageBG;
        [Component("TextNum")] public vFrame.UI.UIText _textQuantity;
        [GameObject("ImageSelected")] public GameObject _imageSelected;
        [GameObject("Container")] public GameObject _container;

        /// <summary>
        /// When true, SetQuantity hides the text for quantities of 0 or 1; SetQuantityString
        /// ignores this flag.
        /// </summary>
        public bool AutoHideQuantity = true;
        private bool _clickEnabled = true;
        
        public event Action OnClick;

        public ItemIconContext ItemContext => _itemContext;

        public void SetQuantity(int quantity)
        {
            // For example, 5 shows "5", while 1 hides the label even though its text is still set
            // to "1".
            if (AutoHideQuantity) 
                _textQuantity.gameObject.SetActive(quantity > 1);
            _textQuantity.text = quantity.ToString();
        }

        public void SetQuantityString(string value)
        {
            _textQuantity.gameObject.SetActive(true);
            _textQuantity.text = value;
        }

        public void SetGrayed(bool value)
        {
            // The value is stored and applied to the sub-view once it has been created.
            _grayed = value;
            _viewInst?.SetGray(value);
        }   

        public void SetSelected(bool value)
        {
            _imageSelected.SetActive(value);
        }

        public bool IsSelected()
        {
            return _imageSelected.activeSelf;
        }

        public void SetClickEnabled(bool value)
        {
            _clickEnabled = value;
            // Clicks are blocked by turning off raycasting on ImageBG; OnBackgroundClicked does
            // not check _clickEnabled itself.
            ImageBG.raycastTarget = value;
        }

        public bool IsClickEnabled()
        {
            return _clickEnabled;
        }

        [ComponentEvent("ImageBG", ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void OnBackgroundClicked()
        {
            // An OnClick subscriber replaces the sub-view's own click handling instead of running
            // alongside it.
            if (OnClick != null)
            {
                OnClick();
                return;
            }
            _viewInst?.HandleClick();
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            return await Refresh(context);
        }

        protected override bool OnClose()
        {
            Reset();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            Reset();
            // A context of any other type leaves the slot empty after Reset. True is returned at
            // once while the sub-view keeps loading in the background.
            if (context is ItemIconContext itemContext)
            {
                UpdateFromContext(itemContext);
            }
            return await UniTask.FromResult(true);
        }

        public void Reset()
        {
            if (_viewInst)
            {
                _viewInst.Recycle();
            }

            // Bumping the version here makes any still-pending UpdateFromContext discard the view
            // it is creating.
            _viewInst = null;
            _loadVersion++;
            // Reset clears the gray and click flags and the selection, but leaves
            // ImageBG.raycastTarget and _itemContext as they were.
            _grayed = false;
            _clickEnabled = true;
            _imageSelected.SetActive(false);
            _textQuantity.text = string.Empty;
        }

        /// <summary>
        /// Runs as async void, so exceptions here are not observed by the caller. _viewInst stays
        /// null until creation finishes, and SetItemMaterial calls made before then reach no view.
        /// The stored gray flag is applied once the view exists.
        /// </summary>
        private async void UpdateFromContext(ItemIconContext itemContext)
        {
            // The context is stored before the lookup, so ItemContext reflects the latest request
            // even when no sub-view is made.
            _itemContext = itemContext;
            if (!ViewTypeMap.TryGetValue(itemContext.ItemType, out var viewType))
                return;
            var version = _loadVersion;
            var iv = await CreateSubView(viewType, _container.transform, itemContext);
            // Example: a refresh captures version 4, then a second refresh calls Reset and raises
            // it to 5 before the first view arrives. The first view is recycled here and only the
            // second is kept.
            if (version != _loadVersion)
            {
                (iv as ItemIconView)?.Recycle();
                return;
            }
            _viewInst = iv as ItemIconView;
            _viewInst?.SetGray(_grayed);
            // This runs only after the view exists, so it overwrites any SetQuantity or
            // SetQuantityString call made while loading.
            SetQuantity(itemContext.Quantity);
        }

        public void SetBgMaterial(Material material)
        {
            ImageBG.material = material;
        }

        public void SetItemMaterial(Material material)
        {
            _viewInst?.SetMaterial(material);
        }
    }
    
    public struct ItemIconContext
    {
        private const int GoodsNumberProperty = 241;

        public ItemIconDataType ItemIconDataType;
        public string IconPath;
        public EntityType EntityType;
        public ulong EntityId;
        public ItemIconType ItemType;
        public int ItemConfigId;
        public ResourceType ResourceType;
        public int Quantity;
        
        /// <summary>
        /// Only IconPath and the data type are set; every other field keeps its default, so
        /// Quantity stays 0.
        /// </summary>
        public static ItemIconContext Simple(string path)
        {
            return new ItemIconContext
            {
                ItemIconDataType = ItemIconDataType.Simple,
                IconPath = path,
            };
        }

        
        /// <summary>
        /// The quantity is read once when the context is built, so later changes to the entity show
        /// only after a new context is made. Only EntityType.Goods is accepted; other types throw.
        /// </summary>
        public static ItemIconContext FromEntity(EntityType entityType, ulong entityId)
        {
            return new ItemIconContext
            {
                ItemIconDataType = ItemIconDataType.FromEntity,
                EntityType = entityType,
                EntityId = entityId,
                ItemType = EntityTypeToItemType(entityType),
                Quantity = GetEntityQuantity(entityType, entityId)
            };
        }
        
        public static ItemIconContext FromConfig(ItemIconType type, int id, int quantity = 0)
        {
            return new ItemIconContext
            {
                ItemIconDataType = ItemIconDataType.FromConfig,
                ItemType = type,
                ItemConfigId = id,
                Quantity = quantity,
            };
        }

        public static ItemIconContext FromResource(ResourceType resourceType, int quantity = 0)
        {
            return new ItemIconContext()
            {
                ItemIconDataType = ItemIconDataType.FromResource,
                ItemType = ItemIconType.Resource,
                ResourceType = resourceType,
                Quantity = quantity,
            };
        }

        private static ItemIconType EntityTypeToItemType(EntityType entityType)
        {
            switch (entityType)
            {
                case EntityType.Goods:
                    return ItemIconType.Goods;
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
            }
        }

        private static int GetEntityQuantity(EntityType entityType, ulong entityId)
        {
            var entity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(entityType, entityId);
            switch (entityType)
            {
                case EntityType.Goods:
                    return entity.GetIntProperty(GoodsNumberProperty, 0);
                default:
                    throw new ArgumentOutOfRangeException(nameof(entityType), entityType, null);
            }
        }
    }
}
