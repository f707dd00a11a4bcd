/*
 * Manages a tab bar whose buttons select pages, each page a sub-view whose type is taken from a
 * list by index. Pages are created lazily on first show under the "Cache" canvas and kept in
 * _pages by index. A page is refreshed on each show and moved under the configured parent only
 * once the refresh succeeds. ChangePage hides the current page, shows the new one and records the
 * selection only if no later ChangePage call started while it was awaiting. SetPageClasses and
 * SetPageParent must be called before the first ChangePage.
 */
using System;
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using UnityEngine;
using UnityEngine.Events;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;
using LogTagDef = Game.Constant.LogTagDef;

namespace Hotfix.Game.UI.Common.UITabGroups
{
    public class TabsAbility : UIItem
    {
        private List<Type> _classes;
        private Dictionary<int, IUIItem> _pages;
        private int _currentTabIndex;
        private Transform _parent;
        private bool _pageSoundDisabled;
        /// <summary>
        /// Index of the latest ChangePage call; an earlier call that finishes after it sees a
        /// mismatch and hides its page.
        /// </summary>
        private int _pendingTabIndex;

        [Component("TabUIButtonGroup")]
        public UIButtonGroup ButtonGroup;

        protected override void OnActivate()
        {
            base.OnActivate();
            _classes = new List<Type>();
            _pages = new Dictionary<int, IUIItem>();
            // -1 means no page is selected, so the first HidePage finds no entry and does nothing.
            _currentTabIndex = -1;
            ButtonGroup.onSelectedChanged.AddListener(OnButtonGroupSelectedChanged);
        }

        private void OnButtonGroupSelectedChanged(int index)
        {
            // Nothing in this class clears the flag once DisablePageSound has set it.
            if (_pageSoundDisabled)
                return;
            PlaySoundById(SoundIdDef.UIPageChange);
        }

        public void DisablePageSound()
        {
            _pageSoundDisabled = true;
        }

        public void SetPageClasses(List<Type> classes)
        {
            _classes = classes;
        }

        public void SetPageParent(Transform parent)
        {
            _parent = parent;
        }

        public void SetSelectPageIndex(int index)
        {
            _currentTabIndex = index;
            ButtonGroup.SelectedIndex = index;
        }

        public int GetSelectPageIndex()
        {
            return _currentTabIndex;
        }

        public async UniTask<bool> ChangePage(int index)
        {
            //这里设置SelectedIndex的意义在于传入的index是非法的时候按钮会自动跳回之前选的那个页签
            ButtonGroup.SelectedIndex = index;
            _pendingTabIndex = index;
            HidePage();
            var status = await ShowPage(index);
            if (!status)
                return false;
            // Another ChangePage started during the await: if tabs 1 then 2 are clicked quickly,
            // the call for 1 hides page 1 and returns false, leaving 2 selected.
            if (index != _pendingTabIndex)
            {
                _pages[index].SetVisible(false);
                return false;
            }
            SetSelectPageIndex(index);
            return true;
        }

        private async UniTask<bool> ShowPage(int index)
        {
            var cache = Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("Cache");
            if (!_pages.ContainsKey(index))
            {
                // The page type comes from _classes by index, so an index outside the list throws
                // here.
                var page = await CreateSubView(_classes[index], cache) as IUIItem;
                if (page == null)
                {
                    Logger.Error(LogTagDef.View, "TabPage Create Fail");
                    return false;
                }

                // Another call may have created the same page during the await; the duplicate is
                // recycled so each index keeps one page.
                if (_pages.ContainsKey(index))
                    page.Recycle();
                else
                    _pages.Add(index, page);
            }

            var i = _pages[index];
            var status = await i.Refresh();
            //如果设置刷新失败,把之前放入的临时父节点cache替换回去
            if (!status)
            {
                i.PlaceToParent(cache);
                return false;
            }

            // Re-parenting happens on every successful show, so a reused page is moved out of the
            // cache canvas again too.
            i.PlaceToParent(_parent);
            i.SetVisible(true);
            return true;
        }

        private void HidePage()
        {
            var index = GetSelectPageIndex();
            //检查该页签是否曾经初始化过
            if (!_pages.ContainsKey(index))
                return;
            _pages[index].SetVisible(false);
        }

        public void RefreshPage(int index)
        {
            if (!_pages.ContainsKey(index))
                return;
            // The returned task is not awaited, so callers get no success result and the page is
            // not re-parented on failure.
            _pages[index].Refresh();
        }

        public void RefreshSelectPage()
        {
            RefreshPage(GetSelectPageIndex());
        }

        public IUIItem GetPageByIndex(int index)
        {
            return !_pages.ContainsKey(index) ? null : _pages[index];
        }

        public void AddButtonToUIButtonGroup(GameObject buttonGameObject, int index)
        {
            ButtonGroup.AddButtonToGroup(buttonGameObject.transform, index);
        }

        /// <summary>
        /// 添加选择时的回调
        /// </summary>
        /// <param name="action">回调委托 Func&lt;int,UniTaskVoid&gt;</param>
        public void AddOnSelectChangedCallBack(Func<int, UniTaskVoid> action)
        {
            if (null == action)
                return;
            // The async callback is wrapped in a lambda and its returned task is dropped, so it
            // runs fire-and-forget after the listener returns.
            ButtonGroup.onSelectedChanged.AddListener(index => { action.Invoke(index); });
        }

        /// <summary>
        /// 添加选择时的回调
        /// </summary>
        /// <param name="action">回调委托 Action&lt;int&gt;</param>
        public void AddOnSelectChangedCallBack(Action<int> action)
        {
            if (null == action)
                return;
            ButtonGroup.onSelectedChanged.AddListener(new UnityAction<int>(action));
        }

        protected override bool OnClose()
        {
            // base.OnClose runs before the pages are recycled; afterwards _pages and _classes stay
            // null until OnActivate builds new ones.
            base.OnClose();
            foreach (var item in _pages)
                item.Value.Recycle();
            _pages.Clear();
            _pages = null;
            _classes.Clear();
            _classes = null;
            _currentTabIndex = -1;
            _parent = null;
            ButtonGroup.ClearButtonList();
            return true;
        }
    }
}
