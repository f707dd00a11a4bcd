/*
 * Drives a hero goods tile bound to an NPC order, through its order popup, a countdown timer and
 * an experience slider popup. A click either collects a finished order, once the current level is
 * past a configured threshold, or opens the order panel for the bound order. Each refresh hides
 * the popups, reopens the order popup when an NPC id is bound, and starts a timer only while that
 * order is Making. The timer recomputes the remaining time from the server stamp and, at zero,
 * plays a sound, refreshes and dispatches a cook-finished event. OnClose recycles both popups and
 * cancels the timer.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Base.Timer;
using Hotfix.Game.Modules.Npc;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Scene;
using static Hotfix.Game.UI.Constant;
using Hotfix.Game.UI.Order;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Events;

namespace Hotfix.Game.Objects.Goods
{
    public class HeroGoods : GoodsView
    {
        private OrderShowPopup _orderShowPopup;
        private HeroExpSliderPopup _npcExpSliderPopup;
        private Timer _timer;

        private long _coolDown;

        private readonly OrderModule _orderModule = GetModule<OrderModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        private readonly ExpBookModule _expBookModule = GetModule<ExpBookModule>();
        private readonly HeroModule _heroModule = GetModule<HeroModule>();
        
        public override async UniTask OnClick()
        {
            // Unactivated goods ignore clicks entirely.
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            var goodsEntityId = Entity.GetIntProperty(PropertyType.BindNpcEntityId);
            int stayBtn = FunctionUtils.GetIntValue(ConstDefines.HeroStayBtn);
            // Collecting on click needs the level to be strictly above HeroStayBtn. With a value
            // of 3, level 4 collects a complete order, while level 3 falls through to the order
            // panel.
            if (_sceneModule.CurrentLevel > stayBtn && OrderIsComplete())
            {
                _orderModule.CookingComplete(goodsEntityId, true, 1);
                // The refresh redraws the popups and timer for the new order state, and the return
                // keeps the order panel from opening as well.
                await Refresh();
                return;
            }

            if (IsShowOrder())
            {
                // The selection is set before TheOrderPanel is created, so it is already in place
                // when the panel opens.
                _orderModule.SetCurrentSelectOrder(goodsEntityId);
                await CreateTopView<TheOrderPanel>();
            }

            await UniTask.CompletedTask;
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            // The view is updated first, and the method returns the base refresh's result.
            await UpdateView();
            return await base.OnRefresh(context);
        }

        private async UniTask UpdateView()
        {
            // Everything is hidden first, so only what this method reopens ends up visible.
            HideUI();
            if (IsShowOrder())
            {
                await OpenShowOrderPopup();
            }

            // This runs on every update, but StartTimer returns early unless the bound order is
            // Making.
            StartTimer();
        }

        private void StartTimer()
        {
            var goodsEntityId = Entity.GetIntProperty(PropertyType.BindNpcEntityId, -1);
            if (goodsEntityId < 0)
            {
                return;
            }

            if (_orderModule.GetOrderState(goodsEntityId) != OrderState.Making)
            {
                return;
            }

            // Any earlier timer is cancelled first, so repeated refreshes never leave two timers
            // ticking.
            _timer?.Cancel();
            var targetOrderInfo = _orderModule.GetOrderById(goodsEntityId);
            var serverStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // Remaining time is BeginTime + Interval - server stamp. For example, begin 1000,
            // interval 60 and stamp 1030 give 30.
            _coolDown = targetOrderInfo.Interval + targetOrderInfo.BeginTime - serverStamp;
            _timer = AttachTimer(1, UpdateTimer);
        }

        private void UpdateTimer()
        {
            var goodsEntityId = Entity.GetIntProperty(PropertyType.BindNpcEntityId, 0);
            var targetOrderInfo = _orderModule.GetOrderById(goodsEntityId);
            if (targetOrderInfo == null)
            {
                // A missing order makes this tick return without cancelling the timer.
                return;
            }
            var serverStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // The value is recomputed from the server clock on each tick rather than decremented.
            _coolDown = targetOrderInfo.Interval + targetOrderInfo.BeginTime - serverStamp;
            if (_coolDown > 0)
            {
                return;
            }

            // At zero or below, the timer is cancelled before the refresh and event, so the finish
            // handling runs once per started timer.
            PlaySoundById(SoundIdDef.FinishOrder, false);
            _timer?.Cancel();
            
            Refresh().Forget();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.CookEventFinish, targetOrderInfo);
        }

        private async UniTask OpenShowOrderPopup()
        {
            // The popup is created lazily and then reused; OnClose recycles it and clears the
            // field so it is rebuilt next time.
            if (_orderShowPopup == null)
            {
                var popup = await CreateSubView<OrderShowPopup>(UIObject, Entity);
                _orderShowPopup = popup;
            }
            _orderShowPopup.SetVisible(true);
            await _orderShowPopup.Refresh();
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The popup sits 50 units higher on y than the shared GoodsDef popup offset.
            var popupOffset = new Vector2(GoodsDef.PopupOffset.x, GoodsDef.PopupOffset.y + 50);
            _orderShowPopup.SetPanelPosition(targetWorldPos, popupOffset);
        }

        public async UniTask CloseHeroExpSliderPopup()
        {
            _npcExpSliderPopup?.SetVisible(false);
            // Rerunning UpdateView after hiding the slider restores the order popup and the timer.
            await UpdateView();
        }

        [Event(EventIdDef.HeroOnDragExpFinish)]
        public async UniTaskVoid OnHeroDevourFinish(IEvent e)
        {
            var context = e.GetContext();
            // The event's context must be a ulong equal to this view's EntityId; any other context
            // is ignored.
            if (context is not ulong goodsEntityId)
            {
                return;
            }

            if (goodsEntityId != EntityId)
            {
                return;
            }
            await CloseHeroExpSliderPopup();
        }

        private bool SetExpSliderValue()
        {
            // The hero is read through HeroEntityId, not the BindNpcEntityId used for orders.
            var goodsEntityId = Entity.GetIntProperty(PropertyType.HeroEntityId);
            var heroLevel = _heroModule.GetHeroProperty(goodsEntityId, NpcPropertyType.Level);
            var npcRecord = NpcUtils.GetLevelRecord(heroLevel);
            var maxExp = npcRecord?.Exp;
            // With no level record, or a record with no Exp, this returns false and leaves the
            // slider unchanged.
            if (maxExp == null)
            {
                return false;
            }

            var heroExp = _heroModule.GetHeroProperty(goodsEntityId, NpcPropertyType.Exp);
            // This relies on _npcExpSliderPopup already existing, which OpenHeroExpSliderPopup
            // ensures before calling here.
            _npcExpSliderPopup.SetProgress(heroLevel, (long) maxExp, heroExp);
            return true;
        }

        public async UniTask OpenHeroExpSliderPopup()
        {
            HideUI();
            if (_npcExpSliderPopup == null)
            {
                var popup = await CreateSubView<HeroExpSliderPopup>(UIObject, Entity);
                _npcExpSliderPopup = popup;
            }

            _npcExpSliderPopup.SetVisible(true);
            await _npcExpSliderPopup.Refresh();
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            var popupOffset = new Vector2(GoodsDef.PopupOffset.x, GoodsDef.PopupOffset.y + 50);
            _npcExpSliderPopup.SetPanelPosition(targetWorldPos, popupOffset);
            // Runs after the popup is visible and positioned, filling it with level, max exp for
            // that level and current exp.
            SetExpSliderValue();
        }

        private bool IsShowOrder()
        {
            var entityId = Entity.GetIntProperty(PropertyType.BindNpcEntityId, -1);
            // Any non-negative id counts as bound, including 0; the -1 default means no NPC.
            return entityId >= 0;
        }

        private bool OrderIsComplete()
        {
            var goodsEntityId = Entity.GetIntProperty(PropertyType.BindNpcEntityId, -1);
            if (goodsEntityId < 0)
            {
                return false;
            }
            return _orderModule.GetOrderState(goodsEntityId) == OrderState.Complete;
        }

        protected override void HideUI()
        {
            base.HideUI();
            _orderShowPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            // Refreshing before the base completion lets the popups reposition on the new tile.
            await Refresh();
            await base.MovingComplete();
        }

        protected override bool OnClose()
        {
            _orderShowPopup?.Recycle();
            _orderShowPopup = null;
            _npcExpSliderPopup?.Recycle();
            _npcExpSliderPopup = null;
            // Cancelling here stops UpdateTimer from firing after the view has closed.
            _timer?.Cancel();
            return base.OnClose();
        }
    }
}
