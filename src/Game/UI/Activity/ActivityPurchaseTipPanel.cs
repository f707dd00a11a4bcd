/*
 * Shows a purchase prompt for an activity, listing its awards with a diamond price, a close button
 * and a buy button. OnOpen takes an ActivityObj from the context, binds the item layout to its
 * award list and writes the price. SetCallback supplies the close action and recharge function
 * that the buttons rely on. An award item's tip button raises ShowTipInfo, which this panel
 * answers by showing a treasure box tip and playing its own hide clip; CloseSpecialTipPanel plays
 * the show clip again. Buying sends a purchase request when diamonds suffice; otherwise it hides
 * the panel content and awaits the recharge function.
 */
namespace Hotfix.Game.UI.Activity
{
    using Clientproto;
    using Cysharp.Threading.Tasks;
    using Hotfix.Common.Constant;
    using Hotfix.Engine.Base.Components;
    using Hotfix.Engine.UI;
    using Hotfix.Engine.UI.Attributes;
    using Hotfix.Engine.Views;
    using Hotfix.Engine.Views.Attributes;
    using Hotfix.Common.Utils;
    using Hotfix.Game.Modules.Activity;
    using Hotfix.Game.Modules.Shop;
    using Hotfix.Game.UI.Common.UILayoutGroup;
    using Hotfix.Game.UI.Shop;
    using vFrame.UI;
    using UnityEngine;
    using vFrame.Core.Events;
    using global::Game.Constant;

    [Asset("Assets/Bundles/UI/UIView/Activity/Prefabs/ActivitySpecialTipPanel.prefab", false)]
    public class ActivityPurchaseTipPanel : UIItem
    {
        /// <summary>
        /// Module lookups are static, so they are resolved once for the type rather than once per
        /// panel.
        /// </summary>
        private static readonly ShopModule ShopModule = GetModule<ShopModule>();

        private static readonly ActivityModule ActModule = GetModule<ActivityModule>();

        #region prefab
        /// <summary>
        /// item列表
        /// </summary>
        [SubView("SafeArea/ImageBG/ScrollView/Viewport/ObjectGroup")]
        public UILayoutGroup<ActivitySpecialTipItem> ItemLayout;

        /// <summary>
        /// 购买按钮
        /// </summary>
        [Component("SafeArea/ImageBG/ButtonPurchase/CostNum")]
        public UIText CostNum;

        /// <summary>
        /// 动画
        /// </summary>
        [Component("/")]
        public Animation Ani;
        #endregion

        /// <summary>
        /// 点击状态
        /// </summary>
        private bool _isClick;

        /// <summary>
        /// 活动数据
        /// </summary>
        private ActivityObj _actObj;

        /// <summary>
        /// 关闭
        /// </summary>
        private System.Action _closeAction;

        /// <summary>
        /// 充值
        /// </summary>
        private System.Func<UniTask> _rechargeFuc;

        /// <summary>
        /// 宝箱tip
        /// </summary>
        private TreasureBoxSpecialTipPanel _specialTipPanel;


        protected override UniTask<bool> OnOpen(object context)
        {
            // The context must be a non-null ActivityObj, because the lines below read it without
            // a check.
            _actObj = context as ActivityObj;
            // The callback is registered before the item count is set and the rebuild runs, so
            // rebuilt items can be filled in through ItemEnabled.
            ItemLayout.SetItemEnabledAction(ItemEnabled);
            CostNum.text = _actObj.PayCost.ToString();
            // There is one layout item per award entry; an empty award list builds no items.
            ItemLayout.ItemCount = _actObj.AwardList.Count;
            ItemLayout.ForceRebuildItems();
            return base.OnOpen(context);
        }

        protected override bool OnClose()
        {
            _specialTipPanel?.Recycle();
            _specialTipPanel = null;
            return base.OnClose();
        }

        /// <summary>
        /// The item index maps directly into AwardList, and the item's OnOpen receives that award
        /// as its context.
        /// </summary>
        private async UniTaskVoid ItemEnabled(ActivitySpecialTipItem item, int index)
        {
            await item.Open(_actObj.AwardList[index]);
        }

        /// <summary>
        /// 功能按钮回调
        /// </summary>
        public void SetCallback(System.Action closeAction, System.Func<UniTask> rechargeFunc)
        {
            _closeAction = closeAction;
            _rechargeFuc = rechargeFunc;
        }

        /// <summary>
        /// 执行动画并刷新数据
        /// </summary>
        public void PlayAnimation(bool isShow = true)
        {
            // isShow picks between the show clip and the hide clip. The panel itself stays open
            // either way.
            Ani.Play(isShow ? "TongYongTanChu" : "TongYongXiaoShi");
        }

        /// <summary>
        /// 展示TIP
        /// </summary>
        [Event(global::Game.Constant.EventIdDef.ShowTipInfo)]
        public async UniTaskVoid ShowTip(IEvent e)
        {
            // The event context is unboxed as the int goods id that the award item's tip button
            // dispatches.
            int info = (int)e.GetContext();
            if (_specialTipPanel == null)
            {
                // The tip is created once under this panel's transform and reused for later tips,
                // with InitInfo refilling it each time.
                _specialTipPanel = await CreateSubView<TreasureBoxSpecialTipPanel>(Transform, null);
            }
            _specialTipPanel?.InitInfo(info);
            _specialTipPanel?.SetVisible(true);
            // The panel plays its hide clip while the tip is showing; the CloseSpecialTipPanel
            // event brings it back.
            PlayAnimation(false);
        }

        /// <summary>
        /// 关闭tip事件
        /// </summary>
        [Event(global::Game.Constant.EventIdDef.CloseSpecialTipPanel)]
        public void CloseSpecialInfoWindowEvent(IEvent e)
        {
            PlayAnimation(true);
        }

        /// <summary>
        /// 背景和关闭按钮
        /// </summary>
        [ComponentEvent("/", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        [ComponentEvent("SafeArea/ImageBG/ButtonClose", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnBtnCloseClick()
        {
            // _isClick is shared with the purchase button, so a click on either button is ignored
            // while the other's handling is still running.
            if (_isClick)
            {
                return;
            }

            _isClick = true;

            await CloseSelf();
        }

        /// <summary>
        /// 购买按钮
        /// </summary>
        [ComponentEvent("SafeArea/ImageBG/ButtonPurchase", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public async UniTaskVoid OnPurchaseButtonClick()
        {
            if (_isClick)
            {
                return;
            }

            _isClick = true;
            // Affordability is checked locally against the diamond price before any request is
            // sent.
            if (ShopModule.CouldBuy(ResourceType.Diamond, _actObj.PayCost))
            {
                // 请求
                ActModule.Purchase(_actObj.ActivityId);
                // The purchase request is not awaited; the panel closes with its animation right
                // after sending it.
                await CloseSelf();
            }
            else
            {
                // 关闭后跳转商店
                if (_rechargeFuc != null)
                {
                    // Without enough diamonds, the panel hides its content and waits on the
                    // recharge function. If no function was set, the click changes nothing.
                    PlayAnimation(false);
                    await _rechargeFuc();
                }
            }

            // Reset so the buttons respond again after a recharge attempt.
            _isClick = false;
        }

        /// <summary>
        /// Plays the close animation, bounded by the destroy token, then invokes the caller's close
        /// action, then recycles this panel.
        /// </summary>
        private async UniTask CloseSelf()
        {
            await AnimationUtils.PlayPanelCloseAnimation(Transform, GetDestroyCancellationToken());
            _closeAction?.Invoke();
            Recycle();
        }
    }
}
