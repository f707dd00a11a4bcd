/*
 * Shows the time-limited gifts as pages of a SimpleScrollSnap. On open it registers click and
 * centering listeners and builds one pagination toggle and one page per gift from
 * TimeLimitGiftModule. It centers the page whose GiftId matches the gift passed as context, then
 * logs the visit through EventLogModule. Pages and toggles are kept in two dictionaries keyed by
 * GiftId and recycled on close, when the listeners are also removed. The previous and next buttons
 * follow the centered panel. The close button, the TimeLimitGiftClose event and any pointer click
 * on the snap view all close the window the same way.
 */
using Cysharp.Threading.Tasks;
using DanielLochner.Assets.SimpleScrollSnap;
using Game.Constant;
using Game.Core.Base.Event;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.EventLog;
using Hotfix.Game.Modules.TimeLimitGift;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Loggers;
using vFrame.UI;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Engine.UI.Attributes;

namespace Hotfix.Game.UI.TimeLimitGift
{
    [Asset("Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftsWindow.prefab", false)]
    [UIView("Window", false, false)]
    public class GiftsWindow : UIPanel
    {
        private bool _isClickClose;
        /// <summary>
        /// The module is fetched once when the window object is created and supplies the gift list
        /// for each InitPages.
        /// </summary>
        private readonly TimeLimitGiftModule _timeLimitGiftModule = GetModule<TimeLimitGiftModule>();
        private readonly Dictionary<int, TimeLimitGiftPage> _pages = new Dictionary<int, TimeLimitGiftPage>();
        private readonly Dictionary<int, GiftToggle> _toggles = new Dictionary<int, GiftToggle>();
        
        [Component("SafeArea/SnapView")]
        public SimpleScrollSnap ScrollSnap;

        [Component("SafeArea/SnapView")]
        public PointerEventDispatcher EventDispatcher;

        [Component("SafeArea/Pagination")]
        public UIToggleGroup ToggleGroup;

        [GameObject("SafeArea/ButtonPrevious")]
        public GameObject ButtonPrevious;

        [GameObject("SafeArea/ButtonNext")]
        public GameObject ButtonNext;

        [Component("/")]
        public Animation Ani;

        protected override async UniTask<bool> OnOpen(object context)
        {
            var gift = context as TimeLimitGiftObj;
            EventDispatcher.onPointerClickEvent.AddListener(OnPointerClick);
            ScrollSnap.OnPanelCentered.AddListener(OnPanelCentered);
            // A null context, or one that is not a TimeLimitGiftObj, gives giftId 0, so no page is
            // focused unless a gift has GiftId 0.
            var giftId = gift == null ? 0 : gift.GiftId;
            // With no gifts, OnOpen returns false before the visit is logged and before the base
            // open runs.
            if (!await InitPages(giftId))
            {
                return false;
            }
            
            var modules = Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<EventLogModule>();
            modules.LogClickTimeLimitPack();

            return await base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            // Pages and toggles are recycled before the listeners are removed and the base close
            // runs.
            ClosePages();
            EventDispatcher.RemoveAllListeners();
            ScrollSnap.OnPanelCentered.RemoveAllListeners();
            return base.OnClose();
        }

        private void UpdateNavigator()
        {
            // With 3 panels, centered panel 0 hides Previous and shows Next, and panel 2 shows
            // Previous and hides Next; with a single panel both are hidden.
            ButtonPrevious.SetActive(ScrollSnap.CenteredPanel != 0);
            ButtonNext.SetActive(ScrollSnap.CenteredPanel != ScrollSnap.NumberOfPanels - 1);
        }

        private void OnPanelCentered(int centeredPanel, int selectedPanel)
        {
            UpdateNavigator();
        }
        
        private void OnPointerClick(UnityEngine.EventSystems.PointerEventData data)
        {
            vFrame.Core.Loggers.Logger.Info(LogTagDef.View, "OnPointerClick");
            // Any click that reaches the snap view's dispatcher closes the whole window.
            CloseSelf().Forget();
        }

        private async UniTask<bool> InitPages(int giftId)
        {
            var gifts = _timeLimitGiftModule.GetGifts();
            if (gifts.Count <= 0)
            {
                return false;
            }

            for (int i = 0; i < gifts.Count; i++)
            {
                var item = gifts[i];
                // Pages are awaited one at a time, so they are added in list order with their list
                // index as position, and only the gift matching giftId is focused.
                await AddPage(item, i, item.GiftId == giftId);
            }

            // The navigator is set once after every page exists; later changes come from
            // OnPanelCentered.
            UpdateNavigator();
            return true;
        }


        private void ClosePages()
        {
            // Each view is recycled before the dictionaries are cleared, so none is lost without
            // being recycled.
            foreach (var page in _pages.Values)
            {
                page.Recycle();
            }

            foreach (var toggle in _toggles.Values)
            {
                toggle.Recycle();
            }

            _pages.Clear();
            _toggles.Clear();
        }

        private string GetInterface(TimeLimitGiftObj item)
        {
            // The gift's Interface picks the page layout, so an Interface of 2 loads
            // ".../Prefabs/GiftPage2.prefab".
            return "Assets/Bundles/UI/UIView/TimeLimitGift/Prefabs/GiftPage" + item.Interface + ".prefab";
        }
        
        private async UniTask AddPage(TimeLimitGiftObj item, int index, bool focus)
        {
            var giftId = item.GiftId;
            // A GiftId that already has a page is skipped, so duplicate gifts in the list give one
            // page and one toggle.
            if (_pages.ContainsKey(giftId))
            {
                return;
            }

            // The toggle is created and registered before the page, one toggle for each page
            // added.
            var toggle = await CreateSubView<GiftToggle>(ToggleGroup.transform);
            toggle.SetGroup(ToggleGroup);
            _toggles.Add(giftId, toggle);
            var path = GetInterface(item);
            // The gift is passed as the page's context, so each page is built from its own
            // TimeLimitGiftObj.
            var page = await CreateSubView<TimeLimitGiftPage>(ScrollSnap.Content, path, false, item);
            // Inserting at index with the focus flag centers the matching gift's page in the snap
            // view.
            ScrollSnap.Add(page.GetRootTransform(), index, focus);
            _pages.Add(giftId, page);
        }

        private void RemovePage(int giftId)
        {
            // Toggle and page are removed independently, so a gift with only one of them still has
            // it removed.
            if (_toggles.TryGetValue(giftId, out var toggle))
            {
                toggle.Recycle();
                _toggles.Remove(giftId);
            }

            if (_pages.TryGetValue(giftId, out var page))
            {
                page.Recycle();
                _pages.Remove(giftId);
            }
        }

        private async UniTaskVoid CloseSelf()
        {
            // _isClickClose is never reset, so once closing starts every later trigger is ignored,
            // and a view whose GameObject is already gone is not closed again.
            if (_isClickClose || GameObject == null)
            {
                return;
            }

            _isClickClose = true;
            // The wait is tied to the view's destroy token, and Recycle runs only after the
            // "WuZiLiBaoOff" animation has finished.
            await Ani.PlayUntilFinished("WuZiLiBaoOff", GetDestroyCancellationToken());
            Recycle();
        }
        
        [Event(EventIdDef.TimeLimitGiftClose)]
        public void OnClose(IEvent e)
        {
            CloseSelf().Forget();
        }
        
        [ComponentEvent("SafeArea/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public void OnBtnCloseClick()
        {
            CloseSelf().Forget();
        }
    }
}
