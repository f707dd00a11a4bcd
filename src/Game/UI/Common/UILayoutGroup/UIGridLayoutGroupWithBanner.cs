/*
 * Drives a poolable grid layout that mixes ordinary items with banners at given indexes, turning
 * each RectTransform the layout enables into a TItem or TBanner sub-view and recycling it when the
 * layout disables it. Opening subscribes four handlers to the layout's enable and disable events.
 * Each enable activates the view asynchronously, stores it by index in its own cache and then
 * calls the caller-set callback. Each disable calls the callback, recycles the view and drops it
 * from the cache. Callbacks must be set before the layout refreshes, since enables fired earlier
 * reach no callback.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.Events;
using vFrame.UI.Layout.Poolable;

namespace Hotfix.Game.UI.Common.UILayoutGroup
{
    /// <summary>
    /// 布局组脚本，与3.X的不同是，具体的子项要继承IView,而不是MonoBehaviour,并且实际使用的Unity的布局组件是UIPoolableGridLayoutGroup
    /// </summary>
    /// <typeparam name="TItem">子项的Type</typeparam>
    public class UIGridLayoutGroupWithBanner<TItem, TBanner> : UIItem
        where TItem : class, IView
        where TBanner : class, IView
    {
        /// <summary>
        /// Live item views keyed by layout index; an index is present only after its activation
        /// finished and until its disable event.
        /// </summary>
        private readonly Dictionary<int, TItem> _cache = new Dictionary<int, TItem>();
        /// <summary>
        /// Kept apart from _cache so item and banner entries cannot overwrite each other even if
        /// they share an index number.
        /// </summary>
        private readonly Dictionary<int, TBanner> _bannerCache = new Dictionary<int, TBanner>();
        private Func<TItem, int, UniTaskVoid> _itemEnabledAction;
        private Action<TItem, int> _itemDisabledAction;

        private Func<TBanner, int, UniTaskVoid> _bannerEnabledAction;
        private Action<TBanner, int> _bannerDisabledAction;

        [Component("/")]
        public UIPoolableBannerGridLayoutGroup LayoutGroup;

        public int ItemCount
        {
            // No count is kept locally; the value lives only on the layout component.
            set => LayoutGroup.ItemCount = value;
            get => LayoutGroup.ItemCount;
        }

        public void SetBannerIndex(List<int> value)
        {
            LayoutGroup.BannerIndexes = value;
        }

        protected override UniTask<bool> OnOpen(object context)
        {
            LayoutGroup.onItemEnabled.AddListener(OnItemEnabled);
            LayoutGroup.onItemDisabled.AddListener(OnItemDisabled);
            LayoutGroup.onBannerEnabled.AddListener(OnBannerEnabled);
            LayoutGroup.onBannerDisabled.AddListener(OnBannerDisabled);
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // ItemCount is set to 0 and ClearItems is called before the listeners are removed, so
            // the disable handlers recycle the cached items and banners during teardown.
            LayoutGroup.ItemCount = 0;
            LayoutGroup.ClearItems();
            // Listeners are removed after the clear so no later layout event reaches this closed
            // view; OnOpen adds them again on the next open.
            LayoutGroup.onItemEnabled.RemoveListener(OnItemEnabled);
            LayoutGroup.onItemDisabled.RemoveListener(OnItemDisabled);
            LayoutGroup.onBannerEnabled.RemoveListener(OnBannerEnabled);
            LayoutGroup.onBannerDisabled.RemoveListener(OnBannerDisabled);
            _cache.Clear();
            _bannerCache.Clear();
            return base.OnClose();
        }

        /// <summary>
        /// 对所有的子项强制刷新布局
        /// Enable和Disable会被触发
        /// 会改变子项的位置和大小，所以一定要重新排版！！！
        /// 会改变子项的位置和大小，所以一定要重新排版！！！
        /// 会改变子项的位置和大小，所以一定要重新排版！！！
        /// </summary>
        /// <param name="immediately">是否需要直接强制刷新，如果为true，会直接调用layoutGroup.SetDirty.反之这是一个指令去刷新</param>
        public void ForceRebuildItems(bool immediately = false)
        {
            LayoutGroup.ForceRebuildItems(immediately);
        }

        /// <summary>
        /// 清除所有的子项
        /// 会调用OnItemDisable
        /// </summary>
        public void ClearItems()
        {
            LayoutGroup.ClearItems();
        }

        /// <summary>
        /// 设置子项激活时的回调,注意，如果是OnRefresh这么做的话，请确保先调用SetItemEnabledAction,再刷新
        /// </summary>
        /// <param name="action"></param>
        public void SetItemEnabledAction(Func<TItem, int, UniTaskVoid> action)
        {
            _itemEnabledAction = action;
        }

        /// <summary>
        /// 设置子项失能时的回调
        /// </summary>
        /// <param name="action"></param>
        public void SetItemDisabledAction(Action<TItem, int> action)
        {
            _itemDisabledAction = action;
        }

        /// <summary>
        /// 设置Banner激活时的回调,注意，如果是OnRefresh这么做的话，请确保先调用SetItemEnabledAction,再刷新
        /// </summary>
        /// <param name="action"></param>
        public void SetBannerEnabledAction(Func<TBanner, int, UniTaskVoid> action)
        {
            _bannerEnabledAction = action;
        }


        /// <summary>
        /// 设置子项失能时的回调
        /// </summary>
        /// <param name="action"></param>
        public void SetBannerDisabledAction(Action<TBanner, int> action)
        {
            _bannerDisabledAction = action;
        }

        private void OnItemEnabled(RectTransform rectTransform, int index)
        {
            // The UnityEvent handler is synchronous, so the async activation is started with
            // Forget and the event returns before the view exists.
            OnItemEnabledInternal(rectTransform, index).Forget();
        }

        private void OnItemDisabled(RectTransform rectTransform, int index)
        {
            OnItemDisabledInternal(rectTransform, index);
        }

        private void OnBannerEnabled(RectTransform rectTransform, int index)
        {
            OnBannerEnabledInternal(rectTransform, index).Forget();
        }

        private void OnBannerDisabled(RectTransform rectTransform, int index)
        {
            OnBannerDisabledInternal(rectTransform, index);
        }


        private async UniTaskVoid OnItemEnabledInternal(RectTransform rectTransform, int index)
        {
            var item1 = await this.ActivateSubViewByTransform<TItem>(rectTransform);
            // A failed activation leaves nothing cached, so the later disable for this index finds
            // no entry and returns early.
            if (item1 == null)
                return;
            _cache[index] = item1;
            _itemEnabledAction?.Invoke(item1, index);
        }

        private void OnItemDisabledInternal(RectTransform rectTransform, int index)
        {
            // Indexes that never finished activating are skipped, and a repeated disable for the
            // same index is a no-op.
            if (!_cache.TryGetValue(index, out var value))
                return;
            // The callback runs before Recycle so it still receives the live view.
            _itemDisabledAction?.Invoke(value, index);
            value.Recycle();
            _cache.Remove(index);
        }

        private async UniTaskVoid OnBannerEnabledInternal(RectTransform rectTransform, int index)
        {
            var item1 = await this.ActivateSubViewByTransform<TBanner>(rectTransform);
            if (item1 == null)
                return;
            _bannerCache[index] = item1;
            _bannerEnabledAction?.Invoke(item1, index);
        }

        private void OnBannerDisabledInternal(RectTransform rectTransform, int index)
        {
            if (!_bannerCache.TryGetValue(index, out var value))
                return;
            // Same order as for items: callback, then Recycle, then removal from the banner cache.
            _bannerDisabledAction?.Invoke(value, index);
            value.Recycle();
            _bannerCache.Remove(index);
        }
    }
}
