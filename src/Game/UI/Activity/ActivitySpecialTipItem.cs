/*
 * Displays one activity award as an item icon, with an optional quantity label and tip button.
 * OnOpen takes a CommActAward from the context, stores its goods id and refreshes the icon from
 * config. The tip button is shown only for seed packages and treasure boxes. Pressing it
 * dispatches ShowTipInfo with the stored id, which the purchase tip panel handles.
 */
namespace Hotfix.Game.UI.Activity
{
    using Clientproto;
    using Cysharp.Threading.Tasks;
    using Hotfix.Common.Constant;
    using global::Game.Constant;
    using Hotfix.Engine.UI.Attributes;
    using Hotfix.Engine.UI;
    using Hotfix.Engine.Views.Attributes;
    using Hotfix.Common.Utils;
    using Hotfix.Game.UI.Common.ItemIcon;
    using UnityEngine;
    using vFrame.Core.Singletons;

    /// <summary>
    /// 活动奖励tip
    /// </summary>
    public class ActivitySpecialTipItem : UIItem
    {
        #region prefab
        /// <summary>
        /// 奖励item
        /// </summary>
        [SubView("ItemIcon")]
        public ItemIcon ItemIcon;

        /// <summary>
        /// itemtip按钮
        /// </summary>
        [GameObject("TipButton")]
        public GameObject TipButton;
        #endregion

        /// <summary>
        /// Goods id of the shown award, kept for the tip check and the tip event.
        /// </summary>
        private int _award;

        private void SaveAward(int award)
        {
            _award = award;
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            // The context must be a non-null CommActAward, because the next line reads it without
            // a check.
            CommActAward award = context as CommActAward;
            SaveAward(award.PayAward);

            // item
            ItemIconContext context1 = ItemIconContext.FromConfig(ItemIconType.Goods, award.PayAward);
            await ItemIcon.Refresh(context1);
            // 数量
            if (award.PayAmount > 1)
            {
                // The quantity label is set only for amounts above one. For example, 3 shows "x3",
                // while an amount of 1 sets no label here.
                ItemIcon.SetQuantityString("x" + award.PayAmount);
            }
            // 是否展示itemTip
            CheckTip();
            return await base.OnOpen(context);
        }

        private void CheckTip()
        {
            // Hidden first so that an item showing a new award does not keep the button from an
            // earlier one.
            TipButton.SetActive(false);
            GoodsTypeDef goodsType = GoodsUtils.GetGoodsType(_award);
            if (goodsType == GoodsTypeDef.SeedsPackage || goodsType == GoodsTypeDef.TreasureBox)
            {
                TipButton.SetActive(true);
            }
        }

        /// <summary>
        /// 商品tip事件
        /// </summary>
        [ComponentEvent("TipButton", ViewDef.ViewEventType.ButtonClick, 0u, 0u, false, SoundIdDef.UIClick)]
        public void OnBtnTipClick()
        {
            // The id goes out through the global event dispatcher, and the parent panel receives
            // it through its ShowTipInfo handler.
            Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.ShowTipInfo, _award);
        }
    }
}
