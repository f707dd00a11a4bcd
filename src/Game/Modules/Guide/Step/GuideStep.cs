/*
 * Base for one step of a guide group: it loads the step's config record once and supplies a
 * prepare/finish pair of scene restrictions driven by that record. GuidePrepare hides UI, bans
 * placement on empty grids, masks goods, raises goods layers, bans goods moves, moves the camera
 * and locks dragging. GuideStepFinish undoes those and then invokes FinishAction. Each helper
 * returns early when its record flag is zero. Most effects are sent as events on the game
 * dispatcher, while banned blocks and raised-layer grids are stored in BlockModule. Subclasses
 * implement StartGuideStep/FinishGuideStep and need Setup called first so their waits can be
 * cancelled.
 */
using System.Collections.Generic;
using System.Linq;
using Cysharp.Threading.Tasks;
using Game.Constant;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Module;
using Hotfix.Game.Modules.Common.Utils;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.Modules.Guide.Step.Imps;
using Hotfix.Game.Modules.Scene;
using Hotfix.Game.UI.Guide;
using vFrame.Core.Loggers;
using UnityEngine;
using XlsxConvert.Auto.GuideConf;
using vFrame.Core.Events;
using System.Threading;
using Game;

namespace Hotfix.Game.Modules.Guide.Step
{
    public abstract class GuideStep
    {
        protected readonly int GuideGroupId;
        protected readonly int GuideStepId;
        protected readonly GuideConf_GuideStep_Record GuideStepRecord;
        /// <summary>
        /// Invoked last by GuideStepFinish when non-null.
        /// </summary>
        protected readonly System.Action FinishAction;
        /// <summary>
        /// Subclasses register cancel callbacks on it and pass it to view creation; a default token
        /// never cancels, so Setup belongs before StartGuideStep.
        /// </summary>
        protected CancellationToken _token;

        /// <summary>
        /// Free-move coordinates, refilled by GetAllActiveGrid and ResetOperateGrid; IsMoveFreeGrid
        /// reads it, so a fill must happen first.
        /// </summary>
        private List<Vector2Int>  _stateNoneChangedGrids;
        
        public abstract UniTask StartGuideStep();

        public abstract void FinishGuideStep();

        protected GuideStep(int groupId, int stepId)
        {
            GuideGroupId = groupId;
            GuideStepId = stepId;
            GuideStepRecord = GuideUtils.GetGuideStep(groupId, stepId);
        }

        protected T GetModule<T>() where T : ModuleBase
        {
            return Singleton<HotfixApp>.Instance().GetModuleManager().GetModule<T>();
        }

        protected void GuideStepFinish()
        {
            // Passing false here shows the UI part again, while GuidePrepare passes true.
            OperateUI(false);
            ResetOperateGrid();
            OperateGoods(true);
            OperateCameraDrag(true);
            SetGuideGoodsLayer(true);
            SetGoodsMoveState(true);
            FinishAction?.Invoke();
        }

        public void Setup(CancellationToken token)
        {
            _token = token;
        }

        /// <summary>
        /// Panels receive FinishGuideAction bound to the subclass's FinishGuideStep, so a panel can
        /// end the step itself.
        /// </summary>
        protected GuideParameterContext GetParameterContext()
        {
            return new GuideParameterContext
            {
                GuideGroupId = GuideGroupId,
                GuideStepId = GuideStepId,
                FinishGuideAction = FinishGuideStep,
            };
        }

        protected void GuidePrepare()
        {
            OperateUI(true);
            OperateGrid();
            OperateGoods(false);
            SetGuideGoodsLayer(false);
            SetGoodsMoveState(false);
            MoveSceneCamera();
            OperateCameraDrag(false);
        }

        private void OperateUI(bool isHide)
        {
            // A HideUIPart of zero or less means this step leaves the main page untouched.
            if (GuideStepRecord.HideUIPart <= 0)
                return;
            var hideUiMsg = new GuideHideMainHomePageMessage(isHide, GuideStepRecord.HideUIPart);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuidePanelHideUI, hideUiMsg);
        }

        /// <summary>
        /// Gathers blocks from every Active area in the current scene, keeps those not Locked, and
        /// refreshes the free-move list as a side effect.
        /// </summary>
        private List<Block> GetAllActiveGrid()
        {
            var areas = GetActiveArea();
            _stateNoneChangedGrids = ParseMoveFreeGrid();
            var blockModule = GetModule<BlockModule>();
            var sceneModule = GetModule<SceneModule>();
            var blocks = new List<Block>();
            foreach (var area in areas)
            {
                var result =  blockModule.GetAreaBlocks(sceneModule.CurrentSceneId, area.Id);
                blocks.AddRange(result.ToList());
            }
            
            var retList = new List<Block>();
            foreach (var block in blocks)
            {
                if(block.State != BlockState.Lock)
                    retList.Add(block);
            }
            return retList;
        }

        /// <summary>
        /// Bans placement on every empty (None) block in active areas, except the free-move
        /// coordinates.
        /// </summary>
        private void OperateGrid()
        {
            if (GuideStepRecord.IsBanOtherGrid == 0)
                return;
            var blockModule = GetModule<BlockModule>();

            var blocks = GetAllActiveGrid();

            foreach (var block in blocks)
            {
                if(block.State != BlockState.None)
                    continue;
                if(IsMoveFreeGrid(block.Coords))
                    continue;
                blockModule.AddBanPlaceBlock(block.Coords);
            }
        }

        private void ResetOperateGrid()
        {
            if (GuideStepRecord.IsBanOtherGrid == 0)
                return;
            _stateNoneChangedGrids = ParseMoveFreeGrid();
            var blockModule = GetModule<BlockModule>();
            // Clears every banned block in BlockModule, not only those this step added.
            blockModule.ClearBanPlaceBlock();
        }

        private bool IsMoveFreeGrid(Vector2Int vector2Int)
        {
            foreach (var grid in _stateNoneChangedGrids)
            {
                if(grid.x == vector2Int.x && grid.y == vector2Int.y)
                    return true;
            }
            return false;
        }

        private List<Area> GetActiveArea()
        {
            var areaModule = GetModule<AreaModule>();
            var areas = areaModule.GetAreas(AreaType.All);
            var result = new List<Area>();
            foreach (var area in areas)
            {
                if (area.State == AreaState.Active)
                    result.Add(area);
            }

            return result;
        }

        /// <summary>
        /// Entries are "x_y" joined by '|'; "3_4|5_6" gives (3,4) and (5,6). An entry that fails
        /// int parsing is logged and skipped, and an empty field gives an empty list.
        /// </summary>
        private List<Vector2Int> ParseMoveFreeGrid()
        {
            var result = new List<Vector2Int>();
            if (string.IsNullOrEmpty(GuideStepRecord.MoveFreePoint))
                return result;
            var split = GuideStepRecord.MoveFreePoint.Split('|');
            foreach (var line in split)
            {
                var xAndY = line.Split('_');
                if (!int.TryParse(xAndY[0], out var x) || !int.TryParse(xAndY[1], out var y))
                {
                    vFrame.Core.Loggers.Logger.Error(LogTagDef.Config, "自由移動格子配置錯誤,{0}",ToString());
                    continue;
                }

                var data = new Vector2Int(x, y);
                result.Add(data);
            }

            return result;
        }

        /// <summary>
        /// Sends the goods ids on non-free blocks as normalMask with an always-empty grayMask;
        /// prepare passes false and finish passes true.
        /// </summary>
        public void OperateGoods(bool isNormal)
        {
            if (GuideStepRecord.IsBanOtherGrid == 0)
                return;
            var blocks = GetAllActiveGrid();
            var goodsModule = GetModule<GoodsModule>();
            
            var normalMask = new List<ulong>();
            var grayMask = new List<ulong>();

            foreach (var block in blocks)
            {
                if (IsMoveFreeGrid(block.Coords))
                    continue;
                var goodsId = goodsModule.GetGoodsByLocation(block.Coords);
                // Ids of zero or less mean no goods stands on that block.
                if (goodsId <=0)
                    continue;
                normalMask.Add(goodsId);
            }
            
            var msg = new GuideChangedGoodsViewState(isNormal, normalMask, grayMask);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideOperateMask, msg);
        }

        public void SetGuideGoodsLayer(bool isReset)
        {
            // ChangeGoodsLayer is both the on/off flag and the layer value sent in the message.
            if (GuideStepRecord.ChangeGoodsLayer == 0)
                return;
            var goodsModule = GetModule<GoodsModule>();
            var blockModule = GetModule<BlockModule>();

            var goods = new List<ulong>();
            var changeLayerGrid = GuideUtils.ParseChangeGoodsLayerGrid(GuideStepRecord);
            //修改抬升高度
            foreach (var grid in changeLayerGrid)
            {
                var goodsId = goodsModule.GetGoodsByLocation( grid);
                if (goodsId <= 0)
                    continue;
                goods.Add(goodsId);
            }

            // Reset clears every recorded grid; otherwise the grids are stored so goods created on
            // them later get the raised layer too.
            if (isReset)
                blockModule.ClearLayerChangedGrid();
            else
            {
                //将格子层级设置为模块中的抬高层级，用与后续新建的物品判断
                blockModule.AddLayerChangedGrids(changeLayerGrid);   
            }
            
            var message = new GuideChangeGoodsLayerMessage(isReset, goods, GuideStepRecord.ChangeGoodsLayer);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideOperateGoodsLayer, message);
        }

        public void MoveSceneCamera()
        {
            // Only GuidePrepare calls this; GuideStepFinish does not move the camera back.
            if (GuideStepRecord.CameraIsMoving == 0)
                return;
            var param = ParseCameraMoveParam();
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideOperateCameraMove, param);
        }

        private Vector2Int ParseCameraMoveParam()
        {
            // CameraParam is "x_y"; if either part fails to parse, the target is (0,0).
            var param = GuideStepRecord.CameraParam.Split('_');
            if (!int.TryParse(param[0], out var x) || !int.TryParse(param[1], out var y))
                return new Vector2Int(0,0);
            return new Vector2Int(x, y);
        }

        /// <summary>
        /// 是否可以拖动摄像机视野
        /// </summary>
        private void OperateCameraDrag(bool isCanDrag)
        {
            // Prepare sends false and finish sends true; a zero flag leaves drag untouched in
            // both.
            if(GuideStepRecord.CameraIsDrag == 0)
                return;
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideOperateCameraCanDrag, isCanDrag);
        }
        
        /// <summary>
        /// 设置物品当前是否可以移动,reset 设置所有物品都不可以移动，然后移动传入的几个物品
        /// </summary>
        public void SetGoodsMoveState(bool isReset = false)
        {
            if(GuideStepRecord.IsBanGoodsMove == 0)
                return;
            if(string.IsNullOrEmpty(GuideStepRecord.BanGoodsMovePoint))
                return;
            var grids = new List<Vector2Int>();
            // Entries are "x_y" joined by '|', parsed with the invariant culture; entries that
            // fail to parse are skipped rather than logged.
            var pointList = GuideStepRecord.BanGoodsMovePoint.Split('|');
            foreach (var point in pointList)
            {
                var coordinate = point.Split('_');
                if (!int.TryParse(coordinate[0], System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture, out var x) 
                    || !int.TryParse(coordinate[1],  System.Globalization.NumberStyles.Float,System.Globalization.CultureInfo.InvariantCulture,out var y))
                    continue;
                grids.Add(new Vector2Int(x,y));
            }
            
            var updateGoodsMessage = new GuideBanGoodsMovingMessage(isReset, grids);
            vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().GetEventDispatcher().DispatchEvent(EventIdDef.GuideOperateGoodsBanMove, updateGoodsMessage);
        }

    }
}
