/*
 * The recipe tab page: it lists every recipe from config, unlocked ones first, and shows one
 * shared info popup for the tapped recipe. SetData collects and sorts the ids once on open, and
 * each refresh sets the item count and rebuilds the list. ItemEnabled opens each RecipeItem and
 * wires its tap to ClickCallBack. That callback creates or reuses the popup, positions it under
 * the tapped item, and hides it when the same recipe is tapped again. Scrolling during a drag
 * hides the popup, and OnClose recycles it and removes the drag listeners.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Game;
using Game.Core.Base.Event;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.UI.Common.UILayoutGroup;
using UnityEngine;
using UnityEngine.EventSystems;
using vFrame.Core;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.OrderConf;
using Time = UnityEngine.Time;

namespace Hotfix.Game.UI.Order
{
    [Asset(Path = "Assets/Bundles/UI/UIView/Order/Prefabs/TheRecipePage.prefab")]
    public class TheRecipePage : UIItem
    {
        /// <summary>
        /// Static, so the popup is shared by every instance of this page. OnClose recycles it and
        /// resets it to null.
        /// </summary>
        private static InfoPanel _infoWindow;
        /// <summary>
        /// Holds the recipe id whose popup is shown, despite its name. The default of 0 means none
        /// is shown.
        /// </summary>
        private int _currentShowIndex;
        private readonly List<int> _recipeIds = new List<int>();
        /// <summary>
        /// Flipped on both begin drag and end drag, so it is true only while a drag is under way.
        /// </summary>
        private bool _isTouch;

        [SubView(Path = "ImageBG/MaterialScrollView/Viewport/Content")]
        public UILayoutGroup<RecipeItem> RecipesLayout;

        [Component(Path = "ImageBG/MaterialScrollView")]
        public DragEventDispatcher DragEventDispatcher;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            SetData();
            
            DragEventDispatcher.onBeginDragEvent.AddListener(OnDragChange);
            DragEventDispatcher.onEndDragEvent.AddListener(OnDragChange);
            
            RecipesLayout.SetItemEnabledAction(ItemEnabled);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            UpdateView();
            return true;
        }

        private void SetData()
        {
            _recipeIds.Clear();
            Singleton<GameApp>.Instance().GetConfigReader().TraverseAllRecord<OrderConf_Recipe_Record>((s) =>
            {
                    _recipeIds.Add(s.Id);
            });
            
            // Unlocked recipes come before locked ones, and each group is in ascending id order.
            // Example: 3 (locked), 1 (unlocked), 2 (locked) sorts to 1, 2, 3.
            _recipeIds.Sort((a,b) =>
            {
                var aIsUnLocked = OrderUtils.RecipeIsUnLocked(a);
                var bIsUnLocked = OrderUtils.RecipeIsUnLocked(b);

                if (aIsUnLocked && !bIsUnLocked)
                {
                    return -1;
                }
            
                if (!aIsUnLocked && bIsUnLocked)
                {
                    return 1;
                }
            
                return a.CompareTo(b);
            });
        }

        private void UpdateView()
        {
            RecipesLayout.ItemCount = _recipeIds.Count;
            RecipesLayout.ForceRebuildItems();
        }

        protected override bool OnClose()
        {
            base.OnClose();
            _infoWindow?.Recycle();
            _infoWindow = null;
            DragEventDispatcher.onDragEvent.RemoveAllListeners();
            DragEventDispatcher.onBeginDragEvent.RemoveAllListeners();
            DragEventDispatcher.onEndDragEvent.RemoveAllListeners();
            return true;
        }

        private async UniTaskVoid ItemEnabled(RecipeItem item, int index)
        {
            // If the item fails to open, it gets no refresh and no tap callback.
            var result = await item.Open(_recipeIds[index] );
            if (!result)
            {
                return;
            }
            await item.Refresh();
            item.SetClickCallBack(ClickCallBack);
        }

        private async UniTaskVoid ClickCallBack(Transform transform, int recipeId)
        {
            // Tapping the recipe that is already shown hides the popup and resets the tracked id,
            // so the next tap shows it again.
            if (recipeId == _currentShowIndex)
            {
                _infoWindow?.SetVisible(false);
                _currentShowIndex = default;
                return;
            }
            
            if (_infoWindow == null)
            {
                _infoWindow = await this.CreateSubView<InfoPanel>(Transform);
            }
            // Covers CreateSubView returning null, in which case nothing is shown.
            if (_infoWindow == null)
            {
                return;
            }
            _infoWindow.SetVisible(true);
            _infoWindow.SetData(recipeId);
            _currentShowIndex = recipeId;

            // Converts the tapped item's world position to a screen point, then to a local point
            // in this page's rect. The popup is placed 111 units below that point.
            var windowPos = Singleton<GameApp>.Instance().UICamera.WorldToScreenPoint(transform.position);
            var rectTransform = Transform as RectTransform;
            var uiCamera = Singleton<GameApp>.Instance().UICamera;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, windowPos, uiCamera,
                out var pos))
            {
                _infoWindow.SetLocalPosition(new Vector3(pos.x, pos.y - 111f, 0));
            }
        }
        
        private void OnDragChange(PointerEventData data)
        {
            _isTouch = !_isTouch;
        }

        [ComponentEvent(Path = "ImageBG/MaterialScrollView", EventType = ViewEventType.ScrollValueChange, SoundId = SoundIdDef.UIClick)]
        public void CloseInfoWindowScrollEvent(Vector2 value)
        {
            // Inertia scrolling after the drag ends leaves the flag false, so only scrolling
            // driven by a finger hides the popup.
            if (_isTouch)
            {
                _infoWindow?.SetVisible(false);
            }
        }
    }
}
