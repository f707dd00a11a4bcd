/*
 * Treasure box goods that hand out rewards by themselves. When the goods appears and is not
 * unactivated, GoodsModule.AutoReward is asked to grant them, and a no-space notice is shown if
 * that fails. Pending rewards in Entity.DropItems are shown in a popup above the tile on each
 * refresh or move. Claiming happens either from that popup or by clicking the goods, and both go
 * through GoodsRewardClickCallBack.
 */
using Cysharp.Threading.Tasks;
using Hotfix.Common.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Popup;
using UnityEngine;

namespace Hotfix.Game.Objects.Goods
{
    public class AutoTreasureBoxGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        /// <summary>
        /// Created on first need, reused, and cleared in OnClose.
        /// </summary>
        private GoodsShowDropPopup _goodsShowDropPopup;

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        protected override bool OnClose()
        {
            base.OnClose();
            if (_goodsShowDropPopup != null)
            {
                _goodsShowDropPopup.Recycle();
            }

            _goodsShowDropPopup = null;
            return true;
        }

        /// <summary>
        /// True when DropItems holds at least one entry.
        /// </summary>
        private bool IsShowDropGoods()
        {
            return Entity.DropItems != null && !Entity.DropItems.IsEmpty();
        }

        /// <summary>
        /// Asks the module to hand over the drops; a false result shows the no-space notice and
        /// leaves the popup up, while on success it waits one Update before recycling the popup.
        /// </summary>
        private async UniTask GoodsRewardClickCallBack()
        {
            var isReceiveComplete = _goodsModule.ReceiveAutoReward(Entity);
            if (!isReceiveComplete)
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                return;
            }

            await UniTask.Delay(0, false, PlayerLoopTiming.Update, GetDestroyCancellationToken());
            _goodsShowDropPopup.Recycle();
        }

        private async UniTask ShowDropGoodsPopup()
        {
            if (_goodsShowDropPopup == null)
            {
                _goodsShowDropPopup = await CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                _goodsShowDropPopup.SetClientClaimedHandle(GoodsRewardClickCallBack);
            }

            _goodsShowDropPopup.SetVisible(true);
            var goodsPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _goodsShowDropPopup.SetPanelPosition(goodsPos, GoodsDef.PopupOffset);
        }

        private async UniTask UpdateView()
        {
            // Hides the popup first, so it stays hidden once the drops are gone.
            _goodsShowDropPopup?.SetVisible(false);
            if (IsShowDropGoods())
            {
                await ShowDropGoodsPopup();
            }
        }

        /// <summary>
        /// Grants the automatic reward once the appear step has finished.
        /// </summary>
        protected override void AfterAppear()
        {
            base.AfterAppear();
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            var result = _goodsModule.AutoReward(Entity);
            if (!result)
            {
                Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
            }
        }

        /// <summary>
        /// A click claims pending drops directly instead of showing the popup.
        /// </summary>
        public override async UniTask OnClick()
        {
            await base.OnClick();
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            if (IsShowDropGoods())
            {
                await GoodsRewardClickCallBack();
            }
        }

        protected override void HideUI()
        {
            base.HideUI();
            _goodsShowDropPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await UpdateView();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
