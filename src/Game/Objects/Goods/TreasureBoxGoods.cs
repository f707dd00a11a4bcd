/*
 * Goods view for a treasure box that manages three floating popups over its tile, a guide arrow, a
 * drop-reward popup and a treasure-hunt activity popup, plus a box info dialog. UpdateView runs on
 * refresh and after moving and decides which popups show. Drop items take precedence and remove
 * the activity popup; otherwise the activity popup appears only for an activated box while a valid
 * treasure-hunt activity exists. A click claims pending drops, or else notifies the guide and
 * opens the info dialog. Each popup is created on first need and reused until recycled, and
 * OnClose recycles all of them.
 */
using System;
using Cysharp.Threading.Tasks;
using Hotfix.Game.Modules.Activity;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine.Views;
using Hotfix.Game.UI.Box;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Events;
using Game.Constant;
using GameApp = global::Game.GameApp;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Objects.Goods
{
    public class TreasureBoxGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = View.GetModule<GoodsModule>();
        private readonly ActivityModule _actModule = View.GetModule<ActivityModule>();
        
        private GoodsShowDropPopup _goodsShowDropPopup;
        private BoxOpenDialog _openDialog;
        private UIObject _boxActivityPopup;
        private GuideTipArrowPopup _guideTipArrowPopup;

        // 状态为可开启时才显示
        private bool IsShowGuideTipArrow()
        {
            // The arrow shows only for an activated box with no pending drops, and only when the
            // guide module asks for it for treasure boxes.
            if(Entity.State != GoodsState.Activated) return false;
            if (IsShowDropGoods()) return false;
            
            return View.GetModule<GuideTipsActionModule>().IsShowArrowTips(ResourcesTypeDef.TreasureBox);
        }
        
        private async UniTask OpenArrowTipsPopup()
        {
            if(!IsShowGuideTipArrow()) return;
            if (null == _guideTipArrowPopup)
            {
                _guideTipArrowPopup = await this.CreateSubView<GuideTipArrowPopup>(UIObject, Entity);
            }
            _guideTipArrowPopup.SetVisible(true);
            
            Vector3 worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The arrow sits 50 units higher than the shared popup offset.
            var offset = GoodsDef.PopupOffset + new Vector2(0, 50f);
            _guideTipArrowPopup.SetPanelPosition(worldPosition, offset);
        }

        public override async UniTask OnClick()
        {
            Logger.Debug("Box Click1");
            await base.OnClick();
            // Base click handling still runs for an unactivated box; only the box-specific part is
            // skipped.
            if(Entity.State == GoodsState.Unactivated) return;

            // 显示奖励
            if (IsShowDropGoods())
            {
                await GoodsRewardClickCallBack();
                return;
            }
            
            // 隐藏箭头提示
            GameApp.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideClickGoods, Entity);
            
            // The dialog opens after the guide click event has been dispatched with the entity as
            // its context.
            await OpenBoxInfoDialog();
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            // 隐藏箭头提示
            _guideTipArrowPopup?.SetVisible(false);
            // The arrow was just hidden, so it comes back only if its conditions still hold, and a
            // stale arrow goes away.
            await OpenArrowTipsPopup();
            _goodsShowDropPopup?.SetVisible(false);
            
            if (IsShowDropGoods())
            {
               // Drops take precedence: the activity popup is removed while rewards wait to be
               // claimed.
               await ShowDropGoodsPopup();
               RecycleBoxActivityPopup();
               return;
            }
            
            // 藏宝图活动刷新
            if (Entity.State != GoodsState.Activated ||
                !_actModule.HasValidActivity(ActivityType.TreasureHunt))
            {
                RecycleBoxActivityPopup();
                return;
            }

            
            await OpenBoxActivityPopup();
        }
        
        private bool IsShowDropGoods()
        {
            // A null drop list and an empty one both mean there is nothing to claim.
            return Entity.DropItems != null && !Entity.DropItems.IsEmpty();
        }
        
        private async UniTask ShowDropGoodsPopup() 
        {
            if (null == _goodsShowDropPopup)
            {
                _goodsShowDropPopup = await this.CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                // The claim handler is registered only when the popup is created, so reusing the
                // popup does not add it again.
                _goodsShowDropPopup.SetClientClaimedHandle(GoodsRewardClickCallBack);
            }
            _goodsShowDropPopup.SetVisible(true);
            
            Vector3 worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _goodsShowDropPopup.SetPanelPosition(worldPosition, GoodsDef.PopupOffset);
        }

        // 客户端领取奖励
        private async UniTask GoodsRewardClickCallBack()
        {
            _guideTipArrowPopup?.SetVisible(false);
            // When receiving fails, the notification is shown and the drop popup stays open for
            // another try.
            if (!_goodsModule.ReceiveBoxOrBagReward(Entity))
            {
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                return;
            }
            
            // Yields once before recycling; if the view is destroyed in the meantime, the delay is
            // cancelled and the recycle does not run.
            await UniTask.Delay(0, cancellationToken:GetDestroyCancellationToken());

            _goodsShowDropPopup.Recycle();
        }
        
        private async UniTask OpenBoxInfoDialog()
        {
            // At most one dialog is opened through this view while this field is set.
            if (_openDialog != null) return;
            
            var openDialog = await CreateTopView<BoxOpenDialog>(GetDestroyCancellationToken(),Entity);
            _openDialog = openDialog;
            // Opening the box removes the activity popup through this callback.
            _openDialog.SetOpenBoxCallBack(RecycleBoxActivityPopup);
        }

        // 界面自己隐藏方式
        protected override void HideUI()
        {
            base.HideUI();
            _goodsShowDropPopup?.SetVisible(false);
            _guideTipArrowPopup?.SetVisible(false);
            _boxActivityPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            // The popups are rebuilt and repositioned for the box's new tile.
            await UpdateView();
        }

        private async UniTask OpenBoxActivityPopup()
        {
            if (_boxActivityPopup == null)
            {
                var view = await this.CreateSubView<UIObject>(UIObject,
                    "Assets/Bundles/UI/UIView/Popup/Prefabs/BoxActivityPopup.prefab");
                _boxActivityPopup = view;
            }
           
            _boxActivityPopup.SetVisible(true);
            
            Vector3 worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _boxActivityPopup.SetPanelPosition(worldPosition, BoxActivityOffset);
        }

        /// <summary>
        /// X is 25 to the right of the shared popup offset, while Y is fixed at 5 instead of being
        /// added; a shared offset of (10,80), for example, gives (35,5).
        /// </summary>
        private static readonly Vector2 BoxActivityOffset = new Vector2(GoodsDef.PopupOffset.x + 25f, 5f);
        
        private void RecycleBoxActivityPopup()
        {
            // Calling this with no popup does nothing; clearing the field lets the next open
            // create a fresh popup.
            _boxActivityPopup?.Recycle();
            _boxActivityPopup = null;
        }
        
        [Event(global::Game.Constant.EventIdDef.ActivityRefresh)]
        public async UniTaskVoid OnActivityRefresh(IEvent e) 
        {
            // Ignored unless the context is a boxed int id of a known activity, the entity exists
            // and the activity is a treasure hunt.
            if (!(e.GetContext() is int activityId ) || 
                !_actModule.ActDic.TryGetValue(activityId, out var act)) return;
            
            if (Entity == null || act.ActType != ActivityType.TreasureHunt) return;

            // An open activity on an activated box shows the popup; any other state removes it.
            if (Entity.State == GoodsState.Activated && act.State == ActivityStateType.Open)
            {
                await OpenBoxActivityPopup();
                return;
            }
                
            RecycleBoxActivityPopup();
        }

        protected override bool OnClose()
        {
            base.OnClose();
            if(_goodsShowDropPopup != null)
                _goodsShowDropPopup.Recycle();
            _goodsShowDropPopup = null;
            
            _guideTipArrowPopup?.Recycle();
            _guideTipArrowPopup = null; 
            RecycleBoxActivityPopup();
            return true;
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }
    }
}
