/*
 * A shop window whose list of items comes from ManualShopModule, and which reacts mostly to
 * dispatched events. On open, it binds the layout's item callback, rebuilds the list and starts a
 * countdown that is updated once a second. Events open a confirm sub-view or a top-level scratcher
 * window, and apply purchases and scratcher picks to the module. After each pick or purchase, the
 * list is refreshed, and so is the scratcher window when it is visible. Both windows are created
 * on first request and cached in static fields. OnClose recycles them and nulls the fields, so the
 * next opening creates new ones.
 */
using Clientproto;
using Cysharp.Threading.Tasks;
using System;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;
using vFrame.UI;
using Game;
using Game.Constant;
using Game.Network;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.ManualShop;
using Hotfix.Game.UI.Common.UILayoutGroup;
using Hotfix.Game.UI.RechargeShop;
using Hotfix.Game.UI.Shop;

namespace Hotfix.Game.UI.ManualShop
{
    [Asset("Assets/Bundles/UI/UIView/ManualShop/Prefabs/ManualShopPanel.prefab")]
    [UIView(WindowType.Window)]
    public class ManualShopPanel : UIPanel
    {
        /// <summary>
        /// Static, so every instance of the panel shares the same module reference.
        /// </summary>
        private static readonly ManualShopModule CurManualShopModule = GetModule<ManualShopModule>();
        /// <summary>
        /// Static caches: created lazily by the event handlers, then recycled and cleared in
        /// OnClose.
        /// </summary>
        private static ConfirmWindow _confirmWindow;
        private static ScratcherWindow _scratcherWindow;
        [SubView("SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup")]
        public UILayoutGroup<ManualShopItem> ItemLayout;

        [Component("SafeArea/ImageBG/Title/TimeBG/TimeContent/Text")]
        public UIText TimeText;

        [GameObject("SafeArea/ImageBG/Title/TimeBG")]
        public GameObject TimeBg;
        [Component("/")]
        public Animation Ani;
        private RechargeShopPanel _rechargeShopPanel;
        private long _time;
        private Timer _timer;
        /// <summary>
        /// Set once by OnBtnCloseClick so repeated clicks cannot start a second close animation and
        /// recycle.
        /// </summary>
        private bool _isClose = false;
        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();

        [Event(EventIdDef.ShowScratcherWindow)]
        public async UniTaskVoid ShowScratcherWindow(IEvent e)
        {
            ManualShopItemObj info = (ManualShopItemObj)e.GetContext();
            // OnBtnCloseClick awaits the same clip before recycling; CloseInfoWindow plays
            // "TongYongTanChu" when the scratcher window is dismissed.
            Ani.Play("TongYongXiaoShi");
            if (_scratcherWindow == null)
            {
                _scratcherWindow = await View.CreateTopView<ScratcherWindow>(GetDestroyCancellationToken());
            }
            // Overload resolution sends this to the private
            // ShowScratcherWindow(ManualShopItemObj), which makes the window visible and then
            // loads the item into it.
            ShowScratcherWindow(info);
        }

        [Event(EventIdDef.ShowConfirmWindow)]
        public async UniTaskVoid ShowConfirmPurchase(IEvent e)
        {
            ManualShopItemObj info = (ManualShopItemObj)e.GetContext();
            if (_confirmWindow == null)
            {
                // Unlike the scratcher window, this one is a sub-view parented under the panel's
                // own Transform.
                _confirmWindow = await CreateSubView<ConfirmWindow>(Transform);
            }
            ShowConfirmWindow(info);
        }

        private void ShowScratcherWindow(ManualShopItemObj info)
        {
            _scratcherWindow?.SetVisible(true);
            _scratcherWindow?.InitInfo(info);
        }

        private void ShowConfirmWindow(ManualShopItemObj info)
        {
            // The item is loaded before the window is made visible.
            _confirmWindow?.CoinInit(info);
            _confirmWindow?.SetVisible(true);
        }

        [Event(EventIdDef.ScratcherClick)]
        public void Scratcher(IEvent e)
        {
            // The context is the card index that ScratcherItem.ScratcherClick dispatches.
            int index = (int)e.GetContext();
            CurManualShopModule.ScratcherReceive(index);
            RefreshShopItem();
        }

        [Event(EventIdDef.ManualPurchase)]
        public void Purchase(IEvent e)
        {
            // Item2 tells the module whether this is a scratch purchase; AdvertiseItem always
            // sends false.
            var (info, isScratch) = ((Tuple<ManualShopItemObj, bool>)e.GetContext());
            CurManualShopModule.Purchase(info, isScratch);
            PurchaseSuccess();
        }

        private void PurchaseSuccess()
        {
            _confirmWindow?.SetVisible(false);
            RefreshShopItem();
        }

        private void RefreshShopItem()
        {
            CurManualShopModule.RefreshItemListInfo();
            // The countdown background is hidden once the shop state reaches
            // ActionShopStateFinish.
            TimeBg.SetActive(CurManualShopModule.GetShopState() != ActionShopState.ActionShopStateFinish);
            RefreshItem();
            // The scratcher window is refreshed only when it exists and is visible, and only with
            // the first Scratcher entry in the list; any later Scratcher entries are ignored.
            if(_scratcherWindow == null || !_scratcherWindow.IsVisible()) return;
            var list = CurManualShopModule.GetManualShopList();

            if (list == null) return;
            foreach (ManualShopItemObj info in list)
            {
                if (info.Type == ManualShopItemType.Scratcher)
                {
                    _scratcherWindow.RefreshItem(info);
                    return;
                }
            }
        }

        private void Init()
        {
            // The callback is bound before RefreshShopItem triggers the first rebuild of the
            // items.
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            RefreshShopItem();
        }
        
        [Event(EventIdDef.ShowRechargePanel)]
        public async UniTaskVoid ShowRechargePanel(IEvent e)
        {
            GameApp.Instance().GetConfigReader();
            // Only a value of 1 for key 2003 creates the recharge panel; any other value shows the
            // ID_200096 notification instead.
            if (FunctionUtils.GetIntValue(2003) == 1)
            {
                _rechargeShopPanel = await View.CreateTopView<RechargeShopPanel>(GetDestroyCancellationToken());
                // The confirm window is hidden only after the recharge panel has been created.
                CloseSubWindow();
                Ani.Play("TongYongXiaoShi");
            }
            else
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_200096");
            }
        }

        private void CloseSubWindow()
        {
            _confirmWindow?.HideSelf().Forget();
        }

        [Event(EventIdDef.CloseSpecialPanel)]
        public void CloseInfoWindowEvent(IEvent e)
        {
            CloseInfoWindow();
        }

        private void CloseInfoWindow()
        {
            if (_scratcherWindow != null && _scratcherWindow.IsVisible())
            {
                Ani.Play("TongYongTanChu");
                _scratcherWindow.HideSelf().Forget();
            }

            // For the recharge panel, only the panel's own animation is played; that panel is not
            // hidden here.
            if (_rechargeShopPanel != null && _rechargeShopPanel.IsVisible())
            {
                Ani.Play("TongYongTanChu");
            }
        }

        private void RefreshItem()
        {
            var list = CurManualShopModule.GetManualShopList();
            // ItemEnabled indexes the same module list, so the index stays in range as long as the
            // list is not changed between the count and the rebuild.
            ItemLayout.ItemCount = list.Count;
            ItemLayout.ForceRebuildItems();
        }

        private async UniTaskVoid ItemEnabled(ManualShopItem item, int index)
        {
            var list = CurManualShopModule.GetManualShopList();
            await item.Open(list[index]);
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            Init();
            TimeStart();
            // The guide module is notified after the list and the timer are set up.
            _guideTipsArrowModule.OnFirstOpenPhysicalPanel();
            return true;
        }

        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public void ClickOutside()
        {
            OnBtnCloseClick().Forget();
        }

        [Event(EventIdDef.ManualShopUpdated)]
        public void OnManualShopUpdated(IEvent e)
        {
            RefreshShopItem();
        }

        #region 倒计时

        private void TimeStart()
        {
            // Only one timer exists at a time; repeated opens reuse it until RemoveTimer clears
            // the field.
            if(_timer != null) return;
            // Called once immediately so the text is filled before the first one-second tick.
            SetTime();
            _timer = AttachTimer(1f, SetTime);
        }
        
        private void SetTime()
        {
            INetworkManager networkManager = HotfixApp.Instance().GetNetworkManager();
            long nowGameTime = networkManager.GetGameServerStamp();
            long serverSetStamp = networkManager.GetGameServerUpdateStamp();
            // Counts down from 86400 (1*24*60*60), less the time elapsed since the server's update
            // stamp. For example, an elapsed value of 3600 gives 82800. Nothing clamps the result,
            // so it goes negative once the elapsed value passes 86400.
            _time = 1 * 24 * 60 * 60 - (nowGameTime - serverSetStamp);
            TimeText.text = TimeFormatUtils.TimeStampFormat(_time);
        }

        private void RemoveTimer()
        {
            if(_timer == null) return;
            Timer.Cancel(_timer);
            _timer = null;
        }

        #endregion

        /// <summary>
        /// The static window fields are nulled here so the next opening creates new windows instead
        /// of using recycled ones.
        /// </summary>
        protected override bool OnClose()
        {
            RemoveTimer();
            _confirmWindow?.Recycle();
            _confirmWindow = null;
            _scratcherWindow?.Recycle();
            _scratcherWindow = null;
            return base.OnClose();
        }

        #region   按钮

        [ComponentEvent("SafeArea/ImageBG/Title/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // Only the first click proceeds; any later click returns at once while the animation
            // plays.
            if(_isClose) return;
            _isClose = true;
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            Recycle();
        }

        /// <summary>
        /// These handlers are registered with no sound and do nothing, so a click on these areas
        /// runs none of the close logic bound to the root.
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG", ViewDef.ViewEventType.ButtonClick, SoundIdDef.None)]
        public void ClickInner1()
        {
        }   
        [ComponentEvent("SafeArea/ImageBG/Title", ViewDef.ViewEventType.ButtonClick, SoundIdDef.None)]
        public void ClickInner2()
        {
        }

        #endregion
    }
}
