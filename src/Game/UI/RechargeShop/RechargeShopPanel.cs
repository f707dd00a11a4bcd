/*
 * Shows the diamond recharge shop as a recycled list of RechargeShopItem entries built from the
 * module's Diamond list. It also routes the shop's events. A ClickRecharge event from an entry
 * starts a recharge through the module. A ShowRechargeEffect event rebuilds the list and sends a
 * PlayRewardEffect event with the coins and diamonds gained, starting at the bought entry's
 * button. Closing sends CloseRechargeShop, plays the exit animation, awaits the optional close
 * callback and then recycles the panel.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Extensions.UnityEngine;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Scenes.Board;
using System;
using UnityEngine;
using vFrame.Core.Events;
using Game;
using Game.Constant;
using Hotfix.Common.Utils;
using Hotfix.Game.Modules.RechargeShop;
using Hotfix.Game.UI.Common.UILayoutGroup;
using vFrame.UI;

namespace Hotfix.Game.UI.RechargeShop
{
    [Asset("Assets/Bundles/UI/UIView/RechargeShop/Prefabs/RechargeShopPanel.prefab")]
    [UIView("Dialog")]
    public class RechargeShopPanel : UIPanel
    {
        /// <summary>
        /// Static, so the module is fetched once for the type and shared by every panel instance
        /// and by the static ItemEnabled.
        /// </summary>
        private static readonly RechargeShopModule CurRechargeShopModule =  View.GetModule<RechargeShopModule>();

        [SubView("SafeArea/ImageBG/PageContainer/ShopPage/Scroll View/Viewport/ObjectGroup")]
        public UILayoutGroup<RechargeShopItem> ItemLayout;

        [Component("SafeArea/ImageBG/PageContainer/ShopPage/Scroll View")]
        public UIScrollRect ScrollRect;
        [Component("/")]
        public Animation Ani;
        
        
        /// <summary>
        /// Optional callback that the close sequence awaits before the panel is recycled.
        /// </summary>
        private Func<UniTask> _closeFunc;

        public void SetCloseFunc(Func<UniTask> closeFunc)
        {
            _closeFunc = closeFunc;
        }

        private void RefreshPage()
        {
            RefreshItem();
        }
        
        [Event(EventIdDef.ClickRecharge)]
        public async UniTaskVoid OnPurchaseClick(IEvent e)
        {
            // The event context is the RechargeShopItemObj sent by RechargeShopItem.Purchase.
            RechargeShopItemObj rechargeShopItemObj = (RechargeShopItemObj) e.GetContext();
            await CurRechargeShopModule.Recharge(rechargeShopItemObj);
        }
        
        [Event(EventIdDef.ShowRechargeEffect)]
        public void RechargeSuccessEvent(IEvent e)
        {
            RechargeShopItemObj rechargeShopItemObj = (RechargeShopItemObj) e.GetContext();
            RechargeSuccess(rechargeShopItemObj);
        }

        private void RechargeSuccess(RechargeShopItemObj info)
        {
            RefreshShopItem();
            PlayEffect(info);
        }

        private void PlayEffect(RechargeShopItemObj info)
        {
            // BtnTransform was set when the entry opened. The effect starts from that purchase
            // button's current position.
            UIPlayEffectEventContext uiPlayEffectEventContext = new UIPlayEffectEventContext(info.BtnTransform.position);
            if (info.ShopDic.ContainsKey(RechargeAwardType.Coin))
            {
                // Coins are added before diamonds, and each uses the first amount in its award
                // list.
                uiPlayEffectEventContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Gold, info.ShopDic[RechargeAwardType.Coin][0]));
            }

            if (info.ShopDic.ContainsKey(RechargeAwardType.Diamond))
            {
                uiPlayEffectEventContext.ResourcesContexts.Add(new ResourcesContext(ResourceType.Diamond, info.ShopDic[RechargeAwardType.Diamond][0]));
            }
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.PlayRewardEffect,uiPlayEffectEventContext);
        }

        private void RefreshShopItem()
        {
            RefreshPage();
        }

        private void Init()
        {
            ItemLayout.SetItemEnabledAction(ItemEnabled);

        }

        private void RefreshItem()
        {
            // The list size always follows the module's current Diamond list, so a rebuild after a
            // purchase picks up any change to that list.
            ItemLayout.ItemCount = CurRechargeShopModule.RechargeShopDic[RechargeShopType.Diamond].Count;
            ItemLayout.ForceRebuildItems(false);
        }

        /// <summary>
        /// Runs for each entry the layout enables. It opens the entry with the matching data, then
        /// shows the diamond effect whose position matches the entry's index, so entry 0 shows the
        /// first effect and so on.
        /// </summary>
        private static async UniTaskVoid ItemEnabled(RechargeShopItem item, int index)
        {
            await item.Open(CurRechargeShopModule.RechargeShopDic[RechargeShopType.Diamond][index]);
            item.ResetEffect(index);
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The enable callback must be registered before RefreshItem builds the entries.
            Init();
            RefreshItem();
            return true;
        }
        
        /// <summary>
        /// The panel root's click handler uses the same guarded close as the close button.
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public void CloseSubWindow()
        {
            OnBtnCloseClick().Forget();
        }
        
        
        [ComponentEvent("SafeArea/Title/ButtonClose", ViewDef.ViewEventType.ButtonClick, SoundId: SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            if (_isClose)
            {
                return;
            }
            // Set before any await, so further close clicks during the animation are ignored.
            _isClose = true;
            // Sent before the exit animation, so listeners hear about the close at once and not
            // after it finishes.
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CloseRechargeShop, null);
            await Ani.PlayUntilFinished("TongYongXiaoShi", GetDestroyCancellationToken());
            if (_closeFunc != null)
            {
                await _closeFunc();
            }
            Recycle();
        }
        private bool _isClose;

        
        [ComponentEvent("SafeArea/ImageBG", ViewDef.ViewEventType.ButtonClick)]
        public void ClickInner1()
        {
        }
        
        [ComponentEvent("SafeArea/Title",ViewDef.ViewEventType.ButtonClick)]
        public void ClickInner2()
        {
        }
    }
}
