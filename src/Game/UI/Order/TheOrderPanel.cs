/*
 * A window that hosts three tab pages (orders, recipes and materials) in a tab group. It closes on
 * a root tap, on the close button or on a ClosePanel event. OnActivate registers the page classes
 * and their parent before OnOpen hooks the tab-change callback and selects tab 0. Every tab change
 * also dispatches a CloseRecipeCostInfo event with no payload.
 */
using Cysharp.Threading.Tasks;
using Game;
using Hotfix.Common.Constant;
using static Hotfix.Common.Constant.ViewDef;
using Hotfix.Common.Utils;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.UI.Common.UITabGroups;
using System;
using System.Collections.Generic;
using UnityEngine;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using Game.Constant;

namespace Hotfix.Game.UI.Order
{
    [Asset(Path = "Assets/Bundles/UI/UIView/Order/Prefabs/TheOrderPanel.prefab")]
    [UIView(viewLayer = "Window",useShieldLayer = false)]
    
    [Sound(openAudioId=SoundIdDef.UIOpen,closeAudioId=SoundIdDef.UIClose)]
    public class TheOrderPanel : UIPanel
    {
        [SubView(Path = "SafeArea/ImageBG/TabsAbility")] 
        public TabsAbility Tabs;

        [Component(Path = "SafeArea/ImageBG/PageContainer")]
        public Transform PageContainer;

        private bool _isClickClose;

        protected override void OnActivate()
        {
            base.OnActivate();
            
            // The order of this list sets the tab indexes: 0 is orders, 1 is recipes and 2 is
            // materials.
            var pageClasses = new List<Type>
            {
                typeof(OrderPage),
                typeof(TheRecipePage),
                typeof(MaterialPage),
            };

            Tabs.SetPageClasses(pageClasses);
            Tabs.SetPageParent(PageContainer);
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            Tabs.AddOnSelectChangedCallBack(OnTabIndexChanged);
            // Selects the first page directly, so each open starts on the order tab.
            OnTabIndexChanged(0);
            return true;
        }

        private void OnTabIndexChanged(int index)
        {
            // The page change is not awaited, so the event below is dispatched before the new page
            // has finished opening.
            Tabs.ChangePage(index).Forget();
            Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseRecipeCostInfo, null);
        }

        [ComponentEvent(Path = "/", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid CloseSubWindow()
        {
            await ClosePanel();
        }

        [ComponentEvent(Path = "SafeArea/ImageBG/ImageCloseBG/ButtonClose", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            await ClosePanel();
        }

        /// <summary>
        /// 关闭Panle
        /// </summary>
        private async UniTask ClosePanel()
        {
            // All three close routes share this guard, so the animation and recycle happen once
            // per open.
            if (_isClickClose || GameObject == null)
            {
                return;
            }
            _isClickClose = true;
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            Recycle();
        }

        [Event(global::Game.Constant.EventIdDef.ClosePanel)]
        public async UniTaskVoid OnClosePanel(IEvent e)
        {
            await ClosePanel();
        }

        /// <summary>
        /// Empty click handlers on the frame and the title. Because a root tap closes the panel,
        /// they give taps inside the frame a target that does nothing.
        /// </summary>
        [ComponentEvent(Path = "SafeArea/ImageBG", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.None)]
        public void ClickInner1()
        {
        }

        [ComponentEvent(Path = "SafeArea/Title", EventType = ViewEventType.ButtonClick, SoundId = SoundIdDef.None)]
        public void ClickInner2()
        {
        }
    }
}
