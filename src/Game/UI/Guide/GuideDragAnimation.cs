/*
 * Plays a looping drag hint: an icon of the configured goods moves from where such goods lie on
 * the board to a configured end cell. OnOpen takes the step record straight from the context;
 * OnRefresh loads the icon for DragGoodsId and calls SetAnimation, which does nothing when
 * IsDragMoveAnimation is 0. The start comes from SearchDragGoods, which checks the SearchRange
 * cells through GoodsModule and the entity manager; both end points go through
 * TilesPositionToRectLocation into FloatUIObject's local space. A DOTween sequence restarts itself
 * on completion until OnClose kills it.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Game;
using Hotfix.Engine;
using Hotfix.Engine.Base.Singletons;
using Hotfix.Engine.Entity;
using Hotfix.Engine.UI;
using Hotfix.Engine.UI.Attributes;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Hotfix.Common.Utils;
using Hotfix.Common.Constant;
using Game.Common;
using Game.Scenes.Tiles;
using vFrame.Core.Loggers;
using vFrame.UI;
using Logger = vFrame.Core.Loggers.Logger;

namespace Hotfix.Game.UI.Guide
{
    [Asset("Assets/Bundles/UI/UIView/Guide/Prefabs/GuideDragAnimation.prefab")]
    [UIView("FloatUIObject", false)]
    public class GuideDragAnimation : UIPanel
    {
        /// <summary>
        /// Tile positions are treated as local to this object's parent.
        /// </summary>
        [Component("Board/GoodsLayer", 0, 0, true)]
        public Transform GoodsLayer;
        
        /// <summary>
        /// The local space that computed animation positions are expressed in.
        /// </summary>
        [Component("Board/FloatUIObject", 0, 0, true)]
        public Transform FloatUIObject;

        /// <summary>
        /// 图标
        /// </summary>
        [Component("ImageIcon")]
        public UIImage ImageIcon;

        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();
        
        //界面参数
        private XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record _guideStepRecord;
        
        //拖拽的起始位置
        private Vector3 _moveStartPosition;
        
        //拖拽的结束位置
        private Vector3 _endPosition;

        //方便结束动画
        private Sequence _sequence;
        
        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // The `as` cast leaves the record null if the context is of another type.
            _guideStepRecord = context as XlsxConvert.Auto.GuideConf.GuideConf_GuideStep_Record;
            await Refresh();
            return true;
        }
        
        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            // With DragGoodsId 0 or less, the icon keeps the prefab's sprite.
            if (_guideStepRecord.DragGoodsId > 0)
            {
                var path = GoodsUtils.GetGoodsResourcesPath(_guideStepRecord.DragGoodsId);
                var goodsSprite = this.LoadAsset<Sprite>(path);
                this.ImageIcon.sprite = goodsSprite;
            }            
            this.SetAnimation();
            return true;
        }
        
        private void SetAnimation()
        {
            if (_guideStepRecord.IsDragMoveAnimation == 0)
            {
                return;
            }
            this.Transform.gameObject.SetActive(true);
            // Both helpers return Vector2; stored as Vector3 with z 0.
            _moveStartPosition = this.CalcAnimationStartPoint();
            _endPosition = this.CalcAnimationEndPosition();
            ExecuteAnimation();
        }

        //开启新动画
        private void ExecuteAnimation()
        {
            // Every loop snaps the icon back to the start before moving again.
            this.Transform.localPosition = _moveStartPosition;
            _sequence?.Kill();
            _sequence = DOTween.Sequence();
            // A one-second move whose completion calls ExecuteAnimation again, so the hint
            // repeats; killing the old sequence first keeps only one running. Example: start (0,
            // 0), end (200, 0) moves 200 units each second, then jumps back.
            _sequence.Append(this.Transform.DOLocalMove(_endPosition, 1)).onComplete = ExecuteAnimation;
        }
        
        //计算动画起始点
        private Vector2 CalcAnimationStartPoint()
        {
            var goodsUid = this.SearchDragGoods();
            if (goodsUid <= 0)
            {
                // No matching goods in range: the animation starts from local (0, 0).
                return Vector2.zero;
            }
            if (!(Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods,
                    goodsUid) is GoodsEntity goodsEntity))
            {
                return Vector2.zero;
            }
            //计算物品所在的位置
            var startPos = TilesUtils.GetTileCenter(goodsEntity.Location);
            var rect = this.FloatUIObject as RectTransform;
            //转化位置
            var retVector2 = this.TilesPositionToRectLocation(startPos, rect);
            this.Transform.localPosition = retVector2;
            return retVector2;
        }
        //计算动画结束点
        private Vector2 CalcAnimationEndPosition()
        {
            // DragEndPosition is "x_y", e.g. "6_2"; unparsable parts are logged and the end falls
            // back to (0, 0).
            var gridPos = this._guideStepRecord.DragEndPosition.Split('_');
            if (!int.TryParse(gridPos[0], out var xPos) || !int.TryParse(gridPos[1],out var yPos))
            {
                Logger.Error(global::Game.Constant.LogTagDef.Config, "Guide Confing 'SearchRange' Error,{0}",this.ToString());
                return Vector2.zero;
            }
            //计算物品所在的位置
            var startPos = TilesUtils.GetTileCenter(new Vector2Int(xPos, yPos));
            var rect = this.FloatUIObject as RectTransform;
            //转化位置
            var retVector2 = TilesPositionToRectLocation(startPos, rect);
            return retVector2;
        }
        
        //将格子位置转换为界面位置
        private Vector2 TilesPositionToRectLocation(Vector2 tilesPos, RectTransform rect)
        {
            // Board-local tile position to world, then to screen with the scene camera, then into
            // FloatUIObject's local space with the same camera.
            var worldPos = this.GoodsLayer.parent.TransformPoint(tilesPos);
            var screenPos = vFrame.Core.Singletons.Singleton<GameApp>.Instance().SceneCamera.WorldToScreenPoint(worldPos);
            var gameApp = GameApp.Instance();
            RectTransformUtility.ScreenPointToLocalPointInRectangle(this.FloatUIObject as RectTransform,screenPos, gameApp.SceneCamera,out var anchorPos);
            var retVector2 = anchorPos;
            return retVector2;
        }
        
        /// <summary>
        /// Returns the first matching goods in SearchRange order, or 0 when none match.
        /// </summary>
        private ulong SearchDragGoods()
        {
            var gridList = this.ParseGoodsLocation();
            foreach (var v2 in gridList)
            {
                // A value of 0 or less means no goods at this cell.
                var goodsId = this._goodsModule.GetGoodsByLocation(v2);
                if (goodsId <= 0)
                {
                    continue;
                }
                var tempEntity = Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, goodsId);
                if (tempEntity == null)
                {
                    continue;
                }
                // Compares the entity's configured Id property with DragGoodsId, so any goods of
                // that kind in range qualifies.
                if (tempEntity.GetIntProperty((int)PropertyId.Id) != this._guideStepRecord.DragGoodsId)
                {
                    continue;
                }
                return (ulong)goodsId;
            }
            return 0;
        }
        
        //获取所有的解析位置
        private List<Vector2Int> ParseGoodsLocation()
        {
            var retList = new List<Vector2Int>();
            // SearchRange lists cells as "x_y" separated by '|', e.g. "3_4|5_6" gives (3,4) and
            // (5,6); unparsable cells are logged and skipped.
            var grids = this._guideStepRecord.SearchRange.Split('|');
            foreach (var grid in grids)
            {
                string[] gridPos = grid.Split('_');
                if (!int.TryParse(gridPos[0], out var xPos) || !int.TryParse(gridPos[1],out var yPos))
                {
                    Logger.Error(global::Game.Constant.LogTagDef.Config, "Guide Confing 'SearchRange' Error,{0}",this.ToString());
                    continue;
                }
                var vector2 = new Vector2Int(xPos, yPos);
                retList.Add(vector2);
            }
            return retList;
        }

        protected override bool OnClose()
        {
            // Killed before closing so its completion callback cannot restart the loop.
            _sequence?.Kill();
            _sequence = null;
            return base.OnClose();
        }
    }
}
