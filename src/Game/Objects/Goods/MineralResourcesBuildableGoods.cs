/*
 * Controls a two-tile buildable goods through a build cycle. A build counts as running while
 * BuildStartTime + BuildNeedTime is ahead of the server stamp. Each refresh hides every popup and,
 * only in the Default state, shows a countdown while building. When not building it shows a
 * craftsmen mark or a plain mark, chosen by the free-worker count and craftsmen time limit.
 * Clicking a running build either completes it outright near the end or opens a
 * complete-immediately panel, whose stop, complete and ad callbacks change the build. When not
 * building, a click opens a build popup. OnClose recycles and clears the popup fields.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Base.Components;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.CompleteImmediately;
using static Hotfix.Game.UI.Constant;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using vFrame.Core.Events;

namespace Hotfix.Game.Objects.Goods
{
    [Asset("Assets/Bundles/Objects/Goods/Prefabs/GoodsSizeTwo.prefab")]
    public class MineralResourcesBuildableGoods : GoodsView
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        private readonly SceneModule _sceneModule = GetModule<SceneModule>();
        
        private BuildCountdownPopup _mineralResBuildingPopup;
        private MarkPopup _markPopup;
        private CraftsmenMarkPopup _craftsmenMarkPopup;
        private CastleArrowPopup _castleArrow;

            
        public override async UniTask OnClick()
        {
            // Goods flagged IsBackUp ignore clicks.
            if (Entity.GetBooleanProperty(PropertyType.IsBackUp))
            {
                return;
            }
            // Captured before base.OnClick runs, so the later branch uses the build state at the
            // moment of the click.
            var isBuilding = IsBuilding();
            var onceComplete = Entity.GetBooleanProperty(PropertyType.OnceBuildComplete);
            // 如果正在建造，再次点击则尝试立刻完成
            if (isBuilding && !onceComplete)
            {
                // This skips the base click handling completely.
                await OpenCompleteImmediately();
                return;
            }

            await base.OnClick();
            // The base click handling still runs for unactivated goods, but they get no build
            // popup.
            if (Entity.State == GoodsState.Unactivated)
            {
                return;
            }
            
            if (!isBuilding)
            {
                // BuildPopup is created afresh on each such click and is not kept in a field.
                await OpenBuildPopup();
            }
        }

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            await UpdateView();
            return true;
        }

        private async UniTask UpdateView()
        {
            HideUI();
            // Outside the Default state every popup stays hidden.
            if (Entity.State != GoodsState.Default)
            {
                return;
            }
            
            if (!IsBuilding())
            {
                await OpenFreePopup();
            }
            else
            {
                await OpenCountDownPopup();
            }
        }

        protected override int GetBindingDepth()
        {
            return 2;
        }

        protected override void HideUI()
        {
            // Only these four popups are hidden here; base.HideUI is not called.
            _markPopup?.SetVisible(false);
            _mineralResBuildingPopup?.SetVisible(false);
            _craftsmenMarkPopup?.SetVisible(false);
            _castleArrow?.SetVisible(false);
        }

        public override async UniTask MovingComplete()
        {
            await base.MovingComplete();
            await UpdateView();
        }

        /// <summary>
        /// 再次建造时需要支付汤币时刷新支付状态
        /// </summary>
        public async UniTask RefreshPaymentStatus()
        {
            _mineralResBuildingPopup?.RefreshPaymentStatus();
            await OpenArrowPopup();
            // The arrow stays for 4000 ms. The delay is tied to the destroy token, so a destroyed
            // view never reaches the hide line.
            await UniTask.Delay(4000, cancellationToken:GetDestroyCancellationToken());
            _castleArrow?.SetVisible(false);
        }

        private async UniTask OpenArrowPopup()
        {
            if (_castleArrow == null)
            {
                var popup = await CreateSubView<CastleArrowPopup>(UIObject, Entity);
                _castleArrow = popup;
            }
            _castleArrow.SetVisible(true);
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            // The arrow is placed 1.3 right and 1 up from the tile origin, with z forced to 0.
            _castleArrow.SetPanelPosition(new Vector3(targetWorldPos.x + 1.3f ,targetWorldPos.y + 1, 0), GoodsDef.PopupOffset);
        }

        private bool IsBuilding()
        {
            var startTime = Entity.GetLongProperty(PropertyType.BuildStartTime);
            var needTime = Entity.GetIntProperty(PropertyType.BuildNeedTime);
            if (startTime <= 0)
            {
                // A start time of 0 or less means no build has started.
                return false;
            }
            var serverStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            // With start 1000 and need 300, a stamp of 1200 is still building; at 1300 or later it
            // is not.
            return startTime + needTime > serverStamp;
        }

        private async UniTask OpenCountDownPopup()
        {
            if (_mineralResBuildingPopup == null)
            {
                var popup = await CreateSubView<BuildCountdownPopup>(UIObject, Entity);
                _mineralResBuildingPopup = popup;
            }
            _mineralResBuildingPopup.SetVisible(true);
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _mineralResBuildingPopup.SetPanelPosition(targetWorldPos, GoodsDef.FourTileCenterOffset);
        }

        private async UniTask OpenFreePopup()
        {
            // The craftsmen mark takes priority, and the plain mark is the fallback.
            if (IsShowCraftsmenMark())
            {
                await OpenWorkerMenPopup();
                return;
            }

            await OpenMarkPopup();
        }

        private async UniTask OpenMarkPopup()
        {
            if (_markPopup == null)
            {
                var popup = await CreateSubView<MarkPopup>(UIObject);
                _markPopup = popup;
            }
            _markPopup.SetVisible(true);
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _markPopup.SetPanelPosition(targetWorldPos, GoodsDef.FourTileCenterOffset);
        }

        private async UniTask OpenWorkerMenPopup()
        {
            if (_craftsmenMarkPopup == null)
            {
                var popup = await CreateSubView<CraftsmenMarkPopup>(UIObject);
                _craftsmenMarkPopup = popup;
            }
            _craftsmenMarkPopup.SetVisible(true);
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            _craftsmenMarkPopup.SetPanelPosition(targetWorldPos, GoodsDef.FourTileCenterOffset);
        }

        private bool IsShowCraftsmenMark()
        {
            if (Entity.GetLongProperty(PropertyType.BuildStartTime) > 0) // 建造中
            {
                return false;
            }
            
            if (_sceneModule.GetCurrentSceneFreeWorkerCount() > 0)// 当前场景有空闲工人
            {
                return false;
            }

            var needTime = Entity.GetIntProperty(PropertyType.BuildNeedTime);
            var maxCraftsmenTime = _goodsModule.GetCraftsmenMaxTimes();
            // Craftsmen qualify only when their maximum time covers the whole need. A max of 600
            // covers a need of 600 but not 601.
            return maxCraftsmenTime >= needTime;
        }

        private async UniTask OpenBuildPopup()
        {
            var popup = await CreateSubView<BuildPopup>(UIObject,Entity);
            var targetWorldPos = Transform.parent.TransformPoint(Entity.TileOrigin);
            
            popup.SetPanelPosition(targetWorldPos, GoodsDef.FourTilePopupOffset);
        }
        
        [Event(EventIdDef.WorkerResourcesRefresh)]
        public async UniTaskVoid WorkerResourcesRefresh(IEvent e)
        {
            var startTime = Entity.GetLongProperty(PropertyType.BuildStartTime);
            // A running build ignores worker changes; otherwise a refresh can switch between the
            // craftsmen mark and the plain mark.
            if (startTime > 0) // 建造中
            {
                return;
            }
            await Refresh();
        }

        public async UniTask CraftsmenWorkingStart(int reduceTime)
        {
            // The countdown is shown first so the reduction animation plays on a visible popup.
            // The mark popups are then hidden.
            await OpenCountDownPopup();
            _mineralResBuildingPopup?.PlayTimeReduceAnimation(reduceTime);
            _craftsmenMarkPopup?.SetVisible(false);
            _markPopup?.SetVisible(false);
        }

        public void CraftsmenWorkingComplete()
        {
            _mineralResBuildingPopup?.CraftsmenWorkComplete();
        }

        private async UniTask OpenCompleteImmediately()
        {
            var limitTime = FunctionUtils.GetIntValue(ConstDefines.CompleteBuildCondition);
            var serverStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            var needTime = Entity.GetIntProperty(PropertyType.BuildNeedTime);
            // Remaining = start + need - now. With start 1000, need 300, now 1250 and limit 60, 50
            // <= 60 completes the build at once without the panel.
            if (Entity.GetLongProperty(PropertyType.BuildStartTime) + needTime - serverStamp <= limitTime)
            {
                _goodsModule.BuildComplete(Entity);
                await Refresh();
                _mineralResBuildingPopup?.SetVisible(false);
                return;
            }
            var popup = await CreateTopView<CompleteImmediately>(Entity);
            // Each callback is attached only if the panel was created.
            popup?.SetStopCallBack(StopWorking);
            popup?.SetCompleteCallBack(CompleteWorking);
            popup?.SetPlayAdCallback(OnAdPlayingFinish);
        }

        private async UniTaskVoid CompleteWorking()
        {
            _goodsModule.BuildComplete(Entity);
            await Refresh();
            _mineralResBuildingPopup?.SetVisible(false);
        }

        private async UniTaskVoid StopWorking()
        {
            // A failed stop leaves the view unchanged.
            var result = _goodsModule.StopFellingOrBuilding(Entity);
            if (!result)
            {
                return;
            }
            _mineralResBuildingPopup?.Recycle();
            await Refresh();
        }

        protected override bool OnClose()
        {
            _markPopup?.Recycle();
            _markPopup = null;
            _craftsmenMarkPopup?.Recycle();
            _craftsmenMarkPopup = null;
            _mineralResBuildingPopup?.Recycle();
            _mineralResBuildingPopup = null;
            _castleArrow?.Recycle();
            _castleArrow = null;
            return base.OnClose();
        }

        /// <summary>
        /// Completes the build and returns true only when a start time exists and the server stamp
        /// has reached start + need. Otherwise it does nothing and returns false.
        /// </summary>
        public bool CompletedImmediately()
        {

            var startTime = Entity.GetLongProperty(PropertyType.BuildStartTime);
            var needTime = Entity.GetIntProperty(PropertyType.BuildNeedTime);
            var serverStamp = Singleton<HotfixApp>.Instance().GetNetworkManager().GetGameServerStamp();
            if (startTime <= 0)
            {
                return false;
            }

            if (serverStamp < needTime + startTime)
            {
                return false;
            }
            _goodsModule.BuildComplete(Entity);
            return true;
        }

        private async UniTaskVoid OnAdPlayingFinish(int subTime)
        {
            var limitTime = Entity.GetIntProperty(PropertyType.BuildNeedTime);
            _mineralResBuildingPopup?.PlayTimeReduceAnimation(subTime);
            // The ad shortens the stored need time. A need of 300 with subTime 60 becomes 240,
            // which moves the end that IsBuilding checks.
            Entity.SetIntProperty(PropertyType.BuildNeedTime, limitTime - subTime);
            // After one second, unless the view is destroyed first, the popup is told the
            // reduction finished.
            await UniTask.Delay(1000, cancellationToken:GetDestroyCancellationToken());
            _mineralResBuildingPopup?.CraftsmenWorkComplete();
        }
    }
}
