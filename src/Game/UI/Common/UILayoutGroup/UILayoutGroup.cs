/*
 * Pools item views over a plain poolable layout, without banners. The layout's enable and disable
 * events are bound through ComponentEvent attributes rather than listeners added in OnOpen. Each
 * enabled RectTransform becomes a TItem sub-view cached by index, and each disable invokes the
 * caller's callback, recycles the view and forgets the index.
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
using ViewEventType = Hotfix.Common.Constant.ViewDef.ViewEventType;

namespace Hotfix.Game.UI.Common.UILayoutGroup
{
    /// <summary>
    /// 布局组脚本，与3.X的不同是，具体的子项要继承IView,而不是MonoBehaviour,并且实际使用的Unity的布局组件是UIPoolableGridLayoutGroup
    /// </summary>
    /// <typeparam name="TItem">子项的Type</typeparam>
    public class UILayoutGroup<TItem> : UIItem where TItem : class, IView
    {
        /// <summary>
        /// Index to live view; filled only after activation completes, emptied by disable events
        /// and on close.
        /// </summary>
        private readonly Dictionary<int, TItem> _cache = new Dictionary<int, TItem>();
        private Func<TItem, int, UniTaskVoid> _itemEnabledAction;
        private Action<TItem, int> _itemDisabledAction;

        [Component("/")]
        public UIPoolableLayoutGroup LayoutGroup;

        public int ItemCount
        {
            set => LayoutGroup.ItemCount = value;
            get => LayoutGroup.ItemCount;
        }

        protected override bool OnClose()
        {
            // Setting the count to 0 and clearing before _cache.Clear lets the disabled handler
            // recycle the views it still knows about.
            LayoutGroup.ItemCount = 0;
            LayoutGroup.ClearItems();
            _cache.Clear();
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
            // Replaces any earlier callback; only one enable callback is held at a time.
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

        [ComponentEvent("/", ViewEventType.LayoutItemEnabled, useSound: SoundIdDef.UIClick)]
        public async UniTaskVoid OnItemEnabled(RectTransform rectTransform, int index)
        {
            var item1 = await this.ActivateSubViewByTransform<TItem>(rectTransform);
            // If activation yields null, nothing is cached or reported, and the matching disable
            // later returns early.
            if (item1 == null)
                return;
            _cache[index] = item1;
            _itemEnabledAction?.Invoke(item1, index);
        }

        [ComponentEvent("/", ViewEventType.LayoutItemDisabled, useSound: SoundIdDef.UIClick)]
        public void OnItemDisabled(RectTransform rectTransform, int index)
        {
            // Callback first, then Recycle, then removal, so the callback gets a view that is
            // still active.
            if (!_cache.TryGetValue(index, out var value))
                return;
            _itemDisabledAction?.Invoke(value, index);
            value.Recycle();
            _cache.Remove(index);
        }
    }
}
