/*
 * Drives a crop tile that grows over time and then offers a harvest. Growth ends when the server
 * stamp reaches the long property read as startTime plus the int property read as duration. A
 * repeating timer checks this and calls CropRiping when the time is up. A ripe crop has DropItems,
 * which switches the icon, the effect and the drop popup. Clicking a ripe crop drops its items;
 * clicking an unripe crop opens the harvesting popup instead. UpdateView is the shared redraw used
 * by refresh, claims, move completion and the order-UI unlock event. The order-UI blocking lock
 * gates clicks, the timer and the drop popup's visibility.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Timer;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Order;
using Hotfix.Game.Modules.Player;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Effects;
using Hotfix.Game.UI.Popup;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;
using vFrame.Core.Events;
using vFrame.Core.Singletons;

namespace Hotfix.Game.Objects.Goods
{
    public class CropsGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly UiBlockingModule _blockingModule = GetModule<UiBlockingModule>();
        /// <summary>
        /// These are the effect prefab paths for the growing and the mature effect; each effect is
        /// created once and then shown or hidden.
        /// </summary>
        private readonly string _growingPath = "Assets/Bundles/Effects/Prefabs/EFF_ZhiwuShengZhang.prefab";
        private readonly string _maturePath = "Assets/Bundles/Effects/Prefabs/EFF_ZhiwuChengShou.prefab";
        private AdPopupV1 _adPopupV1;
        private GoodsShowDropPopup? _goodsShowDropPopup;
        private CropHarvestingPopup? _cropHarvestingPopup;
        private GoodsEffectHandPoint _growingEffect;
        private GoodsEffectHandPoint _matureEffect;

        /// <summary>
        /// At most one timer is live at a time, because StartTimer cancels the previous one before
        /// registering a new one.
        /// </summary>
        private Timer? _timer;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // OnOpen builds only the ad popup; the timer, icon and effects are drawn by
            // UpdateView.
            await UpdateAdPopup();
            return true;
        }

        public override async UniTask OnClick()
        {
            await base.OnClick();
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            // Clicks are ignored until the order UI block is unlocked.
            if (!_blockingModule.GetLockState(UIDef.UiBlockType.OrderUi).IsUnLocked())
            {
                return;
            }

            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                Singleton<GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideClickGoods, Entity.EntityId);
                // DropGoods reports success. On failure, the drop popup is refreshed and the
                // "ID_NO_SPACE" text notification is shown, and the crop stays ripe.
                var isSuccess = _goodsModule.DropGoods(Entity.Location, Entity.DropItems);
                if (isSuccess)
                {
                    // On success, the crop is marked collected and redrawn first, and then the
                    // drop popup is recycled.
                    await ClaimedDropGoodsCallBack();
                    _goodsShowDropPopup?.Recycle();
                }
                else
                {
                    await _goodsShowDropPopup.Refresh();
                    Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                }
                return;
            }

            // A crop with no pending drops opens the harvesting popup instead.
            await CreateCropHarvest();
        }

        protected override async UniTask<bool> OnRefresh(object? context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask CreateCropHarvest()
        {
            if (_cropHarvestingPopup == null)
            {
                // The harvesting popup goes under UIObjectHigh, unlike the other popups, which go
                // under UIObject.
                var view = await CreateSubView<CropHarvestingPopup>(UIObjectHigh, Entity);
                _cropHarvestingPopup = view;
            }

            _cropHarvestingPopup.SetVisible(true);
            var worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _cropHarvestingPopup.SetPanelPosition(worldPosition, GoodsDef.PopupOffset);
            await _cropHarvestingPopup.RefreshUI();
        }

        private async UniTask UpdateView()
        {
            // The timer is restarted on every redraw, so state changes such as ripening, claiming
            // or unlocking are picked up here.
            StartTimer();
            // The drop popup is hidden first, so it stays hidden when no drops remain;
            // CreateCropDrop shows it again when there are drops.
            _goodsShowDropPopup?.SetVisible(false);
            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                await CreateCropDrop();
            }

            await UpdateAdPopup();
            await UpdateGoodsIcon();
            await AddEffect();
            if (_cropHarvestingPopup != null)
            {
                await _cropHarvestingPopup.RefreshUI();
            }
        }

        private void StartTimer()
        {
            // Cancelling first stops repeated redraws from stacking timers.
            _timer?.Cancel();
            if (Entity.State != GoodsState.Normal || !_blockingModule.GetLockState(UIDef.UiBlockType.OrderUi).IsUnLocked())
                return;
            var curTime = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var startTime = Entity.GetLongProperty(230);
            var duration = Entity.GetIntProperty(227);
            // Crops that already have drops wait for a claim and need no timer.
            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                return;
            }
            // If growth finished while the view was away, the crop ripens at once. For example,
            // startTime 1000, duration 60 and curTime 1070 gives 1070 >= 1060, so CropRiping runs
            // and no timer is registered.
            if (curTime >= startTime + duration)
            {
                _goodsModule.CropRiping(Entity);
                return;
            }
            // The timer calls UpdateTimer at a 1f interval until UpdateTimer cancels it.
            _timer = Timer.Register(1f,UpdateTimer, null, true);
            
 
        }

        private void UpdateTimer()
        {
            var curTime = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var startTime = Entity.GetLongProperty(230);
            var duration = Entity.GetIntProperty(227);
            // For example, with startTime 1000 and duration 60, curTime 1059 leaves 1 and the
            // timer keeps running; curTime 1060 leaves 0, so the timer is cancelled and CropRiping
            // runs.
            if (startTime + duration - curTime <= 0)
            {
                _timer?.Cancel();
                _goodsModule.CropRiping(Entity);
            }
        }

        private async UniTask AddEffect()
        {
            // Both effects are hidden first, so exactly one is shown afterwards: the mature effect
            // when there are drops, the growing effect otherwise.
            _growingEffect?.HideEffect();
            _matureEffect?.HideEffect();
            
            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                if (_matureEffect == null)
                {
                    var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                    _matureEffect = view;
                    _matureEffect.SetEffectPath(_maturePath);
                    _matureEffect.SetLocalPosition(new Vector3(1.385f, 0, 0));
                }
                
                await _matureEffect.ShowEffect();
                return;
            }

            if (_growingEffect == null)
            {
                var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _growingEffect = view;
                _growingEffect.SetEffectPath(_growingPath);
                _growingEffect.SetLocalPosition(new Vector3(1.385f, 0, 0));
            }
            
            await _growingEffect.ShowEffect();
        }

        private async UniTask UpdateGoodsIcon()
        {
            var cropId = Entity.GetIntProperty(201);
            var path = GoodsUtils.GetGrowingResourcesPath(cropId);
            // Ripe crops show the goods sprite instead of the growing sprite for the same id.
            if (Entity.DropItems != null && !Entity.DropItems.IsEmpty())
            {
                path = GoodsUtils.GetGoodsResourcesPath(cropId);
            }
            await GoodsContent.UpdateIcon(path);
        }

        /// <summary>
        /// The ad popup is shown in every state, built with an end time of startTime + duration and
        /// the BuildAd type, and centred with CenterOffset.
        /// </summary>
        private async UniTask UpdateAdPopup()
        {
            if (_adPopupV1 == null)
            {
                var view = await CreateSubView<AdPopupV1>(UIObject);
                _adPopupV1 = view;
            }

            var startTime = Entity.GetLongProperty(230);
            var duration = Entity.GetIntProperty(227);

            var context = new AdPopupV1Context(startTime + duration,AdvertisingType.BuildAd);
            
            await _adPopupV1.Refresh(context);
            _adPopupV1.SetVisible(true);
            var worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _adPopupV1.SetPanelPosition(worldPosition, GoodsDef.CenterOffset);
        }

        private void RecycleAdPopup()
        {
            _adPopupV1?.Recycle();
            _adPopupV1 = null;
        }

        private async UniTask CreateCropDrop()
        {
            if (null == _goodsShowDropPopup)
            {
                var view = await CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                _goodsShowDropPopup = view;
                _goodsShowDropPopup.SetClientClaimedHandle(ClaimedDropGoodsCallBack);
            }

            // The drop popup is visible only in Normal state with the order UI unlocked, the same
            // conditions StartTimer uses.
            _goodsShowDropPopup.SetVisible(Entity.State == GoodsState.Normal && _blockingModule.GetLockState(UIDef.UiBlockType.OrderUi).IsUnLocked());
            var worldPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _goodsShowDropPopup.SetPanelPosition(worldPosition, GoodsDef.PopupOffset);
        }

        /// <summary>
        /// This is both the drop popup's claim handler and the success path of OnClick: it marks
        /// the ripe crop collected and then redraws.
        /// </summary>
        private async UniTask ClaimedDropGoodsCallBack()
        {
            _goodsModule.CropRipingCollection(Entity);
            await UpdateView();
        }

        /// <summary>
        /// Only an OrderUi unlock triggers a redraw; this starts the timer and shows the drop popup
        /// that were held back while the lock was on.
        /// </summary>
        [Event(EventIdDef.UiBlockUnlocked)]
        public async UniTaskVoid OnUiUnlocked(IEvent e)
        {
            if ((UIDef.UiBlockType)e.GetContext() == UIDef.UiBlockType.OrderUi)
            {
                await UpdateView();
            }
        }

        /// <summary>
        /// Hides the three popups without recycling them; the drop popup is deactivated with
        /// SetActive rather than SetVisible.
        /// </summary>
        protected override void HideUI()
        {
            _adPopupV1?.SetVisible(false);
            _goodsShowDropPopup?.SetActive(false);
            _cropHarvestingPopup?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            // The base completion runs first, and then UpdateView repositions every popup at the
            // new tile origin.
            await base.MovingComplete();
            await UpdateView();
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        /// <summary>
        /// Every sub-view is recycled and its reference cleared, so a reopened view builds new
        /// ones. The timer is cancelled so UpdateTimer stops calling CropRiping after close.
        /// </summary>
        protected override bool OnClose()
        {
            base.OnClose();
            RecycleAdPopup();
            if (_goodsShowDropPopup != null)
            {
                _goodsShowDropPopup.Recycle();
            }
            _goodsShowDropPopup = null;
            if (_cropHarvestingPopup != null)
            {
                _cropHarvestingPopup.Recycle();
            }
            _cropHarvestingPopup = null;
            if (_growingEffect != null)
            {
                _growingEffect.Recycle();
            }
            _growingEffect = null;
            if (_matureEffect != null)
            {
                _matureEffect.Recycle();
            }
            _matureEffect = null;
            _timer?.Cancel();
            _timer = null;
            return true;
        }

        /// <summary>
        /// Moves the drop popup onto the FloatUIObject canvas, or back under UIObject when isReset
        /// is true.
        /// </summary>
        public void ChangeGoodsHeadTipLayer(bool isReset)
        {
            var canvas = Hotfix.Engine.Base.Singletons.Singleton<HotfixApp>.Instance().GetUIManager().GetCanvasByViewLevel("FloatUIObject");
            var parent = isReset ? UIObject : canvas;
            _goodsShowDropPopup?.PlaceToParent(parent);
        }
    }
}
