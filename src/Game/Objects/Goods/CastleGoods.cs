/*
 * Scene view for a castle that moves between producing, cooling down and holding rewards. Each
 * refresh hides its popups and effects, then re-shows the star popup and the ad popup. The ad
 * popup is timed to StartTimestamp plus TotalConsumeTime. Next comes a ready or cooldown effect
 * chosen by IsCanProduct, plus the drop popup when DropItems is non-empty. A click is ignored
 * while unactivated or while producing; otherwise it claims drops first, then offers production if
 * the cooldown has passed, and falls back to the level-up dialog. Production takes a worker, flags
 * the entity for three seconds, calls the goods module and refreshes. Popups are created lazily
 * and recycled in OnClose.
 */
using System;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Game.Common;
using Game.Constant;
using Game.Utils;
using Google.Protobuf.Collections;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Guide;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.Modules.Utils;
using Hotfix.Game.UI.Castle;
using Hotfix.Game.UI.Common;
using Hotfix.Game.UI.Effects;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Events;
using EventIdDef = Game.Constant.EventIdDef;
using IDispatcher = vFrame.Core.Events.IEventDispatcher;
using IEvent = vFrame.Core.Events.IEvent;
using Vector2 = UnityEngine.Vector2;
using Vector3 = UnityEngine.Vector3;
using Hotfix.Common.Constant;
using Hotfix.Game.Modules.Goods;
using vFrame.Core.Loggers;
using vFrame.Core.Singletons;
using XlsxConvert.Auto.ResourcesConf;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab", false)]
    public class CastleGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        private AdPopupV1 _adPopupV1;
        private GoodsShowDropPopup _goodsShowDrop;
        private CastleProductPopup _castleProductPopup;
        private CastleStarPopup _castleStarPopup;
        private readonly GuideTipsArrowModule _guideTipsArrowModule = GetModule<GuideTipsArrowModule>();
        private GoodsEffectHandPoint _effectComplete;
        private GoodsEffectHandPoint _effectInterval;
        private GoodsEffectHandPoint _effectCreate;
        /// <summary>
        /// Effect prefab paths, used in order for the ready-to-produce effect, the cooldown effect
        /// and the appearance effect.
        /// </summary>
        private const string _canProductEffectPath = "Assets/Bundles/Effects/Prefabs/EFF_ChengBaoWanCheng.prefab";
        private const string _castleIntervalEffectPath = "Assets/Bundles/Effects/Prefabs/EFF_ChengBaoLengQue.prefab";
        private const string _appearEffectPath = "Assets/Bundles/Effects/Prefabs/EFF_ChengBaoHeCheng.prefab";
        /// <summary>
        /// Entity property key that OnProductCallBack writes the server timestamp into, then resets
        /// to 0 after the production delay.
        /// </summary>
        private const int _productTimestampKey = 216;
        /// <summary>
        /// True only during the production delay and the refresh after it. OnClick returns early
        /// while it is set, so no claim, production or level-up can start mid-production.
        /// </summary>
        private bool _isProducting;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The ad popup is created on open, before any refresh.
            await UpdateAdPopup();

            return true;
        }

        #region 广告

        private async UniTask UpdateAdPopup()
        {
            if (_adPopupV1 == null)
            {
                var view = await CreateSubView<AdPopupV1>(UIObject);
                _adPopupV1 = view;
            }

            // The countdown end is the start plus the total consume time; for example, start 1000
            // and consume 600 give 1600.
            long timestamp = Entity.GetLongProperty(Castle.StartTimestamp);
            int totalConsumeTime = Entity.GetIntProperty(Castle.TotalConsumeTime);
            AdPopupV1Context adPopupV1Context = new AdPopupV1Context(timestamp + totalConsumeTime, AdvertisingType.CastleAd);
            await _adPopupV1.Refresh(adPopupV1Context);
            _adPopupV1.SetVisible(true);
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            _adPopupV1.SetPanelPosition(parentPosition, GoodsDef.CenterOffset);
        }

        private void RecycleAdPopup()
        {
            _adPopupV1?.Recycle();
            _adPopupV1 = null;
        }

        #endregion

        #region UI回调

        public override async UniTask OnClick()
        {
            await base.OnClick();
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }

            if (_isProducting)
            {
                return;
            }

            PlayNormalAnimation();
            
            // Priority order: pending drops are claimed first, then production, and only then the
            // level-up dialog.
            if (IsShowDrop())
            {
                //领取奖励
                await ClaimedDropGoodsCallBack();
                return;
            }

            if (IsCanProduct())
            {
                //生产物品.
                await OpenProductPopup();
                return;
            }

            //升级
            await View.CreateTopView<CastleLevelUpDialog>(GetDestroyCancellationToken(), Entity);
        }

        #endregion

        #region 资源绑定

        protected override int GetBindingDepth()
        {
            return 2;
        }

        #endregion

        #region 刷新显示

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            HideUI();

            // Star popup, ad popup and effect are always refreshed; the drop popup is shown only
            // when drops exist.
            await OpenCastleStarPopup();
            await UpdateAdPopup();
            await ShowEffect();
            if (IsShowDrop())
            {
                await OpenShowDrop();
            }
        }

        private bool IsShowDrop()
        {
            // A null list and an empty list both mean there is nothing to claim.
            return Entity.DropItems != null && !Entity.DropItems.IsEmpty();
        }

        protected override void HideUI()
        {
            _adPopupV1?.SetVisible(false);
            _goodsShowDrop?.SetVisible(false);
            _castleProductPopup?.SetVisible(false);
            _castleStarPopup?.SetVisible(false);
            _effectComplete?.HideEffect();
            _effectInterval?.HideEffect();
            // The base hide runs after this class's own popups and effects are hidden.
            base.HideUI();
        }

        #endregion

        #region 生命周期

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await Refresh();
            // The idle animation restarts after the refreshed state has been drawn.
            PlayNormalAnimation();
        }


        protected override bool OnClose()
        {
            RecycleAdPopup();
            _goodsShowDrop?.Recycle();
            _goodsShowDrop = null;

            _castleProductPopup?.Recycle();
            _castleProductPopup = null;
            _castleStarPopup?.Recycle();
            _castleStarPopup = null;

            _effectComplete?.Recycle();
            _effectInterval?.Recycle();
            _effectCreate?.Recycle();
            return base.OnClose();
        }

        #endregion

        #region 领取交易核心

        private async UniTask OpenShowDrop()
        {
            if (null == _goodsShowDrop)
            {
                var view = await CreateSubView<GoodsShowDropPopup>(UIObject, Entity);
                _goodsShowDrop = view;
                // The claim handler is attached once, when the popup is created.
                _goodsShowDrop.SetClientClaimedHandle(ClaimedDropGoodsCallBack);
            }

            _goodsShowDrop.SetVisible(true);

            //使用左下角相对定位
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            Vector2 offset = new Vector2(277, 218);
            _goodsShowDrop.SetPanelPosition(parentPosition, offset);
        }

        private async UniTask ClaimedDropGoodsCallBack()
        {
            // If the goods module reports that the reward could not be collected, the drop popup
            // is refreshed in place and a no-space notice is shown. The popup stays up for another
            // try.
            if (!_goodsModule.CastleRewardCollection(Entity))
            {
                _goodsShowDrop?.Refresh();
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_SPACE");
                return;
            }

            // On success the drop popup is recycled and cleared before the refresh, so the refresh
            // recreates it only if drops remain.
            _goodsShowDrop?.Recycle();
            _goodsShowDrop = null;
            await Refresh();
        }

        #endregion

        #region 产品交易

        private bool IsCanProduct()
        {
            // A start timestamp of 0 or less means production is allowed. Otherwise it is allowed
            // once server time reaches start plus TotalConsumeTime; for example, start 1000 and
            // consume 600 allow it at 1600 or later.
            long startTimestamp = Entity.GetLongProperty(Castle.StartTimestamp);
            if (startTimestamp <= 0)
                return true;
            int totalConsumeTime = Entity.GetIntProperty(Castle.TotalConsumeTime);
            return HotfixApp.Instance().GetNetworkManager().GetGameServerStamp() >= startTimestamp + totalConsumeTime;
        }

        private async UniTask OpenProductPopup()
        {
            if (null == _castleProductPopup)
            {
                var view = await CreateSubView<CastleProductPopup>(UIObject, Entity);
                _castleProductPopup = view;
                // The production handler is attached once, when the popup is created.
                _castleProductPopup.SetProductCallBack(OnProductCallBack);
            }

            _castleProductPopup.SetVisible(true);

            //使用左下角相对定位
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            Vector2 offset = new Vector2(277, 168);
            _castleProductPopup.SetPanelPosition(parentPosition, offset);
        }

        //伐木产出
        private async UniTaskVoid OnProductCallBack()
        {
            SceneModule sceneModule = GetModule<SceneModule>();
            // Without a free worker nothing changes: a guide tip is triggered and a no-worker
            // notice is shown.
            if (!sceneModule.UseWorker(Entity.EntityId))
            {
                _guideTipsArrowModule.OnResponseTime(GuideTipsResponseTime.WorkerNoEnough);
                HotfixApp.Instance().GetUIManager().AddTextNotificationId("ID_NO_WORKER");
                return;
            }
            
            long timestamp = HotfixApp.Instance().GetNetworkManager().GetGameServerStamp();
            // The timestamp and rewarded state are written before the currency-update event, so
            // listeners see the producing state.
            Entity.SetLongProperty(_productTimestampKey, timestamp);
            Entity.SetIntProperty((int)EntityAttributeKey.EntityState, (int)ActivityCastleState.ActivityCastleRewarded);
            IDispatcher dispatcher = vFrame.Core.Singletons.Singleton<GameApp>.Instance().GetEventDispatcher();
            dispatcher.DispatchEvent(global::Game.Constant.EventIdDef.CurrencyInfoUpdate);

            // The goods module is told to produce only after the entity has been marked.
            _goodsModule.CastleProduct(Entity);
            _isProducting = true;
            GoodsContent?.PlayAnimation("DouDong04");
            // The delay is three TimeConstant.Second units. If the view is destroyed first, the
            // delay is cancelled and the reset steps below do not run.
            await UniTask.Delay(3 * TimeConstant.Second, cancellationToken: GetDestroyCancellationToken());
            Entity.SetLongProperty(_productTimestampKey, 0);
            // The timestamp goes back to 0 and the state back to not-rewarded, followed by a
            // second currency-update event.
            Entity.SetIntProperty((int)EntityAttributeKey.EntityState, (int)ActivityCastleState.ActivityCastleNoRewarded);

            dispatcher.DispatchEvent(global::Game.Constant.EventIdDef.CurrencyInfoUpdate);

            await Refresh();
            // The flag is cleared only after the refresh, so clicks stay blocked until the new
            // state is drawn.
            _isProducting = false;
            PlayNormalAnimation();
        }

        #endregion

        #region 升级星星刷新

        private async UniTask OpenCastleStarPopup()
        {
            if (null == _castleStarPopup)
            {
                var view = await CreateSubView<CastleStarPopup>(UIObject, Entity);
                _castleStarPopup = view;
            }

            _castleStarPopup.SetVisible(true);
            await _castleStarPopup.Refresh();

            // The star animation restarts after the refresh so it matches the current level.
            _castleStarPopup?.RestPlayAnimation();
            Vector3 parentPosition = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The star popup is anchored at the four-tile centre offset raised by 20.
            _castleStarPopup.SetPanelPosition(parentPosition, GoodsDef.FourTileCenterOffset + new Vector2(0, 20));
        }

        #endregion

        #region 显示效果 

        private async UniTask ShowEffect()
        {
            // Both effects are hidden first, so a state change never leaves the other one showing;
            // then exactly one is shown.
            bool isCanProduct = IsCanProduct();
            _effectComplete?.HideEffect();
            _effectInterval?.HideEffect();

            if (isCanProduct)
            {
                await ShowCompleteEffect();
            }
            else
            {
                await ShowIntervalEffect();
            }
        }

        private async UniTask ShowCompleteEffect()
        {
            if (null == _effectComplete)
            {
                var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _effectComplete = view;
                _effectComplete.SetEffectPath(_canProductEffectPath);
                // This local position is relative to the castle transform and is set only when the
                // effect is created.
                _effectComplete.SetLocalPosition(new Vector3(1.385f, 0, 0f));
            }

            await _effectComplete.ShowEffect();
        }

        private async UniTask ShowIntervalEffect()
        {
            if (null == _effectInterval)
            {
                var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _effectInterval = view;
                _effectInterval.SetEffectPath(_castleIntervalEffectPath);
                _effectInterval.SetLocalPosition(new Vector3(1.56f, 0.64f, 0f));
            }

            await _effectInterval.ShowEffect();
        }

        #endregion

        #region 播放动作

        //播放展开动作
        public void PlayStarExpandAnimation()
        {
            // The content animation always plays; the star popup's scale animation runs only below
            // StageMax.
            GoodsContent?.PlayAnimation("DouDong05");
            int castleId = Entity.GetIntProperty(Castle.Id);
            // A missing level property defaults to 1 before the config lookup.
            int castleLevel = Entity.GetIntProperty(Castle.Level, 1);
            ResourcesConf_Castleproduce_Record record =
                CastleUtils.GetCastleLevelConfig(castleId, castleLevel);
            // For example, with StageMax 5, level 3 scales the stars while level 5 returns here.
            if (castleLevel >= record.StageMax)
            {
                return;
            }
            _castleStarPopup?.PlayCastleScaleAnimation();
        }

        //重置动作
        public void ResetStarExpandAnimation()
        {
            GoodsContent?.StopAnimation();
            PlayNormalAnimation();
            // Stops the content animation, reapplies idle, and restarts the star animation,
            // undoing PlayStarExpandAnimation.
            _castleStarPopup?.RestPlayAnimation();
        }

        protected override void AfterAppear()
        {
            base.AfterAppear();
            PlayNormalAnimation();
        }

        //播放待机动画
        private void PlayNormalAnimation()
        {
            int castleId = Entity.GetIntProperty(Castle.Id);
            int castleLevel = Entity.GetIntProperty(Castle.Level, 1);
            ResourcesConf_Castleproduce_Record record =
                CastleUtils.GetCastleLevelConfig(castleId, castleLevel);
            // The opposite check to the expand animation: idle plays only at or above StageMax.
            // Below it, nothing plays and any running animation is left as is.
            if (castleLevel < record.StageMax)
            {
                return;
            }
            
            GoodsContent?.PlayAnimation("DouDong03");
        }

        public override void PlayOtherAppearAnimation()
        {
            base.PlayOtherAppearAnimation();
            // Fire-and-forget, so the appear animation does not wait for the five-second effect.
            ShowCreateEffect().Forget();
        }

        private async UniTask ShowCreateEffect()
        {
            if (null == _effectCreate)
            {
                var view = await CreateSubView<GoodsEffectHandPoint>(Transform);
                _effectCreate = view;
                _effectCreate.SetEffectPath(_appearEffectPath);
                _effectCreate.SetLocalPosition(new Vector3(2.77f, 0.5f, 0f));
            }

            await _effectCreate.ShowEffect();
            // The appearance effect lasts five TimeConstant.Second units before it is recycled;
            // destroying the view cancels the wait.
            await UniTask.Delay(5 * TimeConstant.Second, cancellationToken: GetDestroyCancellationToken());
            _effectCreate?.Recycle();
        }

        #endregion

        #region 事件响应

        [Event(global::Game.Constant.EventIdDef.CastleDevourOnDragBuildingFinish)]
        public void OnCastleDevourFinish(IEvent e)
        {
            var context = e.GetContext();
            // The event context carries an entity id, and only the castle whose id matches resets
            // its animations.
            if (context is ulong entityId)
            {
                if (entityId == EntityId)
                {
                    ResetStarExpandAnimation();
                }
            }
        }

        #endregion
    }
}
