/*
 * Supplies item instances on demand to an optimized horizontal or vertical layout, which calls
 * onItemRequest for an index and onItemRelease when it gives a slot back. Released GameObjects go
 * into a queue and are reused before any new copy of the item prefab is made. A request that
 * completes synchronously returns the item directly. One that has to wait returns a shared loading
 * placeholder instead, and the finished item later takes over its slot through ReplaceItem. While
 * the placeholder is out, requests at or after its index get nothing.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using vFrame.UI.Layout.Optimized;

namespace Hotfix.Game.UI.Common.UILayoutGroup
{
    /// <summary>
    /// 容器组件V2版
    /// </summary>
    /// <typeparam name="TItem">子项的脚本类型</typeparam>
    public class UILayoutGroupV2<TItem> : UIItem where TItem : UIItem
    {
        /// <summary>
        /// Inactive item GameObjects ready for reuse, filled by CacheItemInstance and drained
        /// before any new instance is made.
        /// </summary>
        private readonly Queue<GameObject> _itemCache = new Queue<GameObject>();
        /// <summary>
        /// Active views by layout index; an index is added only when the enable callback accepts
        /// the item.
        /// </summary>
        private readonly Dictionary<int, TItem> _items = new Dictionary<int, TItem>();

        /// <summary>
        /// 水平或垂直布局组脚本
        /// </summary>
        [Component("/")] public UIOptimizedHorizontalOrVerticalLayoutGroup LayoutGroup;

        /// <summary>
        /// 数据项请求回调
        /// </summary>
        private Func<TItem, int, UniTask<bool>> _dataRequestAction;

        /// <summary>
        /// 子项启用回调
        /// </summary>
        private Func<TItem, int, UniTask<bool>> _itemEnableAction;

        /// <summary>
        /// 子项禁用回调
        /// </summary>
        private Action<TItem, int> _itemDisableAction;

        /// <summary>
        /// 子项预制
        /// </summary>
        private GameObject _itemPrototype;

        /// <summary>
        /// (用于网络请求)加载子项预制
        /// </summary>
        private GameObject _loadingItemPrototype;

        /// <summary>
        /// 加载中子项实例
        /// </summary>
        private GameObject _loadingItem;

        /// <summary>
        /// 加载中子项实例所处的下标(在Grid中的下标)
        /// </summary>
        private int _loadingItemIndex;

        /// <summary>
        /// 是否正在加载子项
        /// </summary>
        private bool _isLoading;

        /// <summary>
        /// 设置子项预制
        /// </summary>
        public void SetItemPrototype(GameObject prefab)
        {
            // Unity's overloaded bool check, so a destroyed prefab is rejected as well as null.
            if (!prefab)
                throw new ArgumentException("Prefab cannot be null.");
            _itemPrototype = prefab;
        }

        /// <summary>
        /// 设置子项预制
        /// </summary>
        /// <param name="prefabPath">预制路径</param>
        public void SetItemPrototype(string prefabPath)
        {
            if (string.IsNullOrEmpty(prefabPath))
                throw new ArgumentException("Prefab path cannot be null or empty.");
            _itemPrototype = this.LoadAsset<GameObject>(prefabPath);
            if (!_itemPrototype)
                throw new Exception($"Loading asset failed: {prefabPath}");
        }

        /// <summary>
        /// 设置(用于网络请求)加载子项预制
        /// </summary>
        public void SetLoadingItemPrototype(GameObject item)
        {
            if (!item)
                throw new ArgumentException("Loading item prefab cannot be null");
            _loadingItemPrototype = item;
        }

        /// <summary>
        /// 设置(用于网络请求)加载子项预制
        /// </summary>
        /// <param name="itemPath">预制路径</param>
        public void SetLoadingItemPrototype(string itemPath)
        {
            if (string.IsNullOrEmpty(itemPath))
                throw new ArgumentException("Loading item path cannot be null or empty.");
            _loadingItemPrototype = this.LoadAsset<GameObject>(itemPath);
            if (!_loadingItemPrototype)
                throw new Exception($"Loading asset failed: {itemPath}");
        }

        /// <summary>
        /// 获取或设置子项总个数
        /// </summary>
        public int ItemCount
        {
            set => LayoutGroup.ItemCount = value;
            get => LayoutGroup.ItemCount;
        }

        /// <summary>
        /// 强制刷新
        /// </summary>
        public void ForceRebuildItems(bool immediately = false)
        {
            LayoutGroup.ForceRebuildItems();
        }

        /// <summary>
        /// 清除所有
        /// </summary>
        public void ClearItems()
        {
            LayoutGroup.ClearItems();
        }

        /// <summary>
        /// 设置子项可用时必定会被触发方法
        /// 这个回调中不应该做太过繁重的操作
        /// </summary>
        public void SetItemEnabledAction(Func<TItem, int, UniTask<bool>> action)
        {
            _itemEnableAction = action;
        }

        /// <summary>
        /// 设置子项不可用时必定会被触发方法
        /// 这个回调中不应该做太过繁重的操作
        /// </summary>
        public void SetItemDisabledAction(Action<TItem, int> action)
        {
            _itemDisableAction = action;
        }

        /// <summary>
        /// 设置数据请求回调
        /// 只有当子项在该回调被调用时才会显示出来
        /// 在回调中可以处理网络请求等操作
        /// 回调返回值会作为 当前移除的child 消隍与否的条件
        /// 建议一定要写转圈圈
        /// </summary>
        public void SetDataRequestAction(Func<TItem, int, UniTask<bool>> action)
        {
            _dataRequestAction = action;
        }

        protected override UniTask<bool> OnOpen(object context)
        {
            LayoutGroup.onItemRequest += OnItemRequest;
            LayoutGroup.onItemRelease += OnItemRelease;
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            LayoutGroup.onItemRequest -= OnItemRequest;
            LayoutGroup.onItemRelease -= OnItemRelease;
            LayoutGroup.ItemCount = 0;
            LayoutGroup.ClearItems();
            // Views still registered are recycled here directly, since the release handler was
            // unsubscribed above and ClearItems cannot reach it.
            foreach (var item in _items)
            {
                item.Value.Recycle();
            }

            _items.Clear();
            return base.OnClose();
        }

        /// <summary>
        /// The placeholder is opt-in: without SetLoadingItemPrototype, a slow request leaves its
        /// slot null until the finished item replaces it.
        /// </summary>
        private bool IsLoadingEnabled()
        {
            return null != _loadingItemPrototype;
        }

        private RectTransform OnItemRequest(int index)
        {
            // While a placeholder occupies _loadingItemIndex, later slots are refused so the list
            // stops growing past the unfinished item; earlier indexes are still served.
            if (_isLoading && index >= _loadingItemIndex)
                return null;
            // The async request is started and checked at once: if it did not suspend, its
            // RectTransform, or null on rejection, is returned directly.
            var awaiter = OnItemRequestInternal(index).GetAwaiter();
            if (awaiter.IsCompleted)
                return awaiter.GetResult();

            // Otherwise the request keeps running and the placeholder fills the slot for now.
            return ShowLoading(index);
        }

        private RectTransform ShowLoading(int index)
        {
            // Without a loading prefab, or with a placeholder already showing, the slot gets null;
            // only one placeholder exists at a time.
            if (!IsLoadingEnabled() || _isLoading)
                return null;
            _isLoading = true;
            _loadingItemIndex = index;
            // The placeholder is created once under the layout and reused for later waits.
            if (!_loadingItem)
            {
                _loadingItem = UnityEngine.Object.Instantiate(_loadingItemPrototype, LayoutGroup.transform, false);
                _loadingItem.name = "Loading";
            }

            _loadingItem.SetActive(true);
            return _loadingItem.transform as RectTransform;
        }

        private void HideLoading()
        {
            if (!IsLoadingEnabled() || !_isLoading)
                return;
            _loadingItem.SetActive(false);
            _isLoading = false;
        }

        private void OnItemRelease(int index, RectTransform rectTransform)
        {
            // The placeholder is never pooled as an item; HideLoading deactivates it instead.
            if (_loadingItem && _loadingItem.transform == rectTransform)
                return;
            OnItemReleaseInternal(index, rectTransform);
        }

        private async UniTask<RectTransform> OnItemRequestInternal(int index)
        {
            // The frame count is compared later: a change means the request ran across frames, so
            // the placeholder is hidden and the slot is handed over through ReplaceItem.
            var frame = Time.frameCount;
            var go = _itemCache.Count > 0 ? _itemCache.Dequeue() : CreateItemInstance();
            // Kept inactive while the view is activated and the callback decides, so a rejected
            // item does not appear.
            go.SetActive(false);
            go.name = "Item_" + index;
            var item = await this.ActivateSubViewByGameObject<TItem>(go);
            // Returning false from the enable callback rejects the index: the view is recycled,
            // its GameObject goes back to the pool and the slot gets null.
            if (!await _itemEnableAction(item, index))
            {
                item.Recycle();
                CacheItemInstance(go);
                if (Time.frameCount - frame > 0)
                    HideLoading();
                return null;
            }

            go.SetActive(true);
            // Dictionary.Add throws if the index is already present, so each index must be
            // released before it is requested again.
            _items.Add(index, item);
            var rt = go.transform as RectTransform;
            if (Time.frameCount - frame > 0)
            {
                HideLoading();
                // The layout already holds the placeholder for this index, so the real item is
                // swapped in by index.
                LayoutGroup.ReplaceItem(index, rt);
            }

            return rt;
        }

        private void OnItemReleaseInternal(int index, RectTransform rectTransform)
        {
            // The view is recycled only if it was registered, but the GameObject is pooled either
            // way so the instance can be reused.
            if (_items.TryGetValue(index, out var item))
            {
                _itemDisableAction?.Invoke(item, index);
                item.Recycle();
            }

            _items.Remove(index);
            CacheItemInstance(rectTransform.gameObject);
        }

        private async UniTaskVoid RequestDataAndCreateItem(int index)
        {
            await UniTask.DelayFrame(1, cancellationToken: GetDestroyCancellationToken());
            var go = _itemCache.Count > 0 ? _itemCache.Dequeue() : CreateItemInstance();
            go.SetActive(true);
            var item = await this.ActivateSubViewByGameObject<TItem>(go);
            if (!await _dataRequestAction(item, index))
            {
                item.Recycle();
                CacheItemInstance(go);
            }
            else
            {
                LayoutGroup.ReplaceItem(_loadingItemIndex, go.transform as RectTransform);
            }
        }

        private GameObject CreateItemInstance()
        {
            // Throws when no prototype was set, so SetItemPrototype must run before the layout
            // first requests items.
            if (!_itemPrototype)
                throw new Exception("Item prototype cannot be null");
            return UnityEngine.Object.Instantiate(_itemPrototype, LayoutGroup.transform, false);
        }

        private void CacheItemInstance(GameObject gameObject)
        {
            if (!gameObject)
                return;
            // Deactivated before queuing so pooled instances stay hidden under the layout.
            gameObject.SetActive(false);
            _itemCache.Enqueue(gameObject);
        }
    }
}
