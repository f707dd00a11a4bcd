/*
 * Flies a goods icon from its board position to a foundation or castle, then hands the move to
 * GoodsModule. OnOpen requires a MoveMessage and loads the goods icon through Refresh.
 * ExecuteAnimation places the icon over the start point, works out an end point in the UIObject
 * rect's local space, and runs a DOTween sequence. The sequence moves for 0.3 s, then scales to
 * 0.75 over another 0.3 s. When it completes, the palace is moved to the foundation and the
 * control is recycled; closing earlier kills the sequence.
 */
using Cysharp.Threading.Tasks;
using DG.Tweening;
using Hotfix.Common.Constant;
using Hotfix.Common.Utils;
using Hotfix.Engine;
using Hotfix.Engine.Views;
using Hotfix.Engine.Views.Attributes;
using Hotfix.Game.Entities;
using Hotfix.Game.Modules.Goods;
using Hotfix.Game.UI.Popup;
using UnityEngine;
using UnityEngine.EventSystems;
using vFrame.UI;
using Game.Scenes.Tiles;
using Hotfix.Engine.Base.Singletons;

namespace Hotfix.Game.UI.Castle
{
    [Asset("Assets/Bundles/UI/UIView/Castle/Prefabs/PalaceMoveControl.prefab")]
    public class PalaceMoveControl : UIObject
    {
        private readonly GoodsModule _goodsModule = GetModule<GoodsModule>();

        private GoodsEntity _entity;
        private Vector3 _startPos;
        private ulong _targetEntityId;

        private Sequence _sequence;
        
        private System.Action _moveCompleteAction;
        
        [Component("ImageIcon")]
        public UIImage ImageIcon;

        [Component("Board/GoodsLayer", dynamicIntercepted: true)]
        public Transform GoodsLayer;
        
        [Component("Board/UIObject", dynamicIntercepted: true)]
        public Transform UIObject;

        protected override async UniTask<bool> OnOpen(object context)
        {
            await base.OnOpen(context);
            // A context that is not a MoveMessage fails the open, after the base open has already
            // run.
            if (!(context is MoveMessage message))
            {
                return false;
            }

            _entity = message.GoodsEntity;
            _startPos = message.Pos;
            _targetEntityId = message.TargetEntityId;

            await Refresh();
            return true;
        }

        protected override async UniTask<bool> OnRefresh(object context = null)
        {
            await base.OnRefresh(context);
            
            UpdateView();
            return true;
        }

        private void UpdateView()
        {
            var iconPath = GoodsUtils.GetGoodsResourcesPath(_entity.GetIntProperty(GoodsPropertyDef.Icon));
            
            // The sprite loads synchronously from the path built from the goods' Icon property.
            var sprite = LoadAsset<Sprite>(iconPath);
            ImageIcon.sprite = sprite;
        }

        private void CalcPosition()
        {
            //得到屏幕坐标系上的这个点
            Vector2 screenPosition = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera.WorldToScreenPoint(_startPos);

            // World positions go through the scene camera to screen space and then into UIObject's
            // local space. If UIObject is not a RectTransform, the icon keeps its current
            // position.
            var rectTransform = UIObject as RectTransform;
            if (rectTransform == null)
            {
                return;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform, screenPosition,
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera, out var localPos);

            // The start point is shifted 150 right and 100 up from the projected goods position.
            Transform.localPosition = new Vector3(localPos.x + 150, localPos.y + 100);
        }

        public void ExecuteAnimation()
        {
            CalcPosition();
            var endPos = CalcFoundEndPosition();

            _sequence = DOTween.Sequence();
            // onComplete is attached to the sequence that Append returns, so it fires after both
            // tweens, about 0.6 s in, not after the move alone.
            _sequence.Append(Transform.DOLocalMove(endPos, 0.3f)).onComplete += OnDoMoveComplete;
            _sequence.Append(Transform.DOScale(new Vector3(0.75f, 0.75f, 0.75f), 0.3f));
        }

        public void SetDoMoveCompleteCallBack(System.Action callBack)
        {
            _moveCompleteAction = callBack;
        }

        private void OnDoMoveComplete()
        {
            BuildingPalaceToFoundation();
            Recycle();
        }
        
        private Vector3 CalcFoundEndPosition()
        {
            ulong foundationId;
            // Stairs move to the message's target entity, while other goods ask GoodsModule for
            // their castle building. An id of 0 or a missing entity sends the icon to the local
            // origin.
            if (_entity.GetIntProperty(GoodsPropertyDef.Type) == (int)GoodsTypeDef.Stairs)
            {
                foundationId = _targetEntityId;
            }
            else
            {
                foundationId = _goodsModule.FindBuildingToCastleEntity(_entity);
                if (foundationId <= 0)
                {
                    return Vector3.zero;
                }
            }
            
            //计算落脚点坐标
            var baseEntity =
                Singleton<HotfixApp>.Instance().GetEntityManager().GetEntity(EntityDef.EntityType.Goods, foundationId);
            if (baseEntity == null)
            {
                return Vector3.zero;
            }

            var entity = baseEntity as GoodsEntity;
            // Any goods type other than Castle is treated as a foundation.
            if (baseEntity.GetIntProperty(GoodsPropertyDef.Type) != (int)GoodsTypeDef.Castle)
            {
                return CalcFoundationPosition(entity);
            }
            
            return CalcCastlePosition(entity);
        }

        /// <summary>
        /// Picks the tile the moved goods ends on from the foundation's facing. For example, a
        /// foundation at (4, 7) facing Top gives (5, 8). Left, or an unknown direction, gives the
        /// foundation's own tile.
        /// </summary>
        private Vector2Int GetEndGoodsLocation(GoodsEntity foundationEntity)
        {
            switch (foundationEntity.GetIntProperty(GoodsPropertyDef.Direct))
            {
                case DirectionDef.Left: return foundationEntity.Location;
                case DirectionDef.Right: return new Vector2Int(foundationEntity.Location.x + 1, foundationEntity.Location.y);
                case DirectionDef.Top: return new Vector2Int(foundationEntity.Location.x + 1, foundationEntity.Location.y + 1);
                case DirectionDef.Bottom: return new Vector2Int(foundationEntity.Location.x, foundationEntity.Location.y + 1);
            }
            return foundationEntity.Location;
        }
        
        private Vector3 CalcFoundationPosition(GoodsEntity entity)
        {
            // 得到落脚点屏幕坐标
            var tilesCenter = TilesUtils.GetTileCenter(GetEndGoodsLocation(entity));
            Vector2 screenPosition = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera.WorldToScreenPoint(tilesCenter);

            var rectTransform = UIObject as RectTransform;
            if (rectTransform == null)
            {
                return Vector3.zero;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform,
                screenPosition,
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera,
                out var localPos);

            // A per-direction pixel offset is added after projection; for example, Right adds (10,
            // 40).
            var offset = GetFoundationOffset(entity);
            
            return new Vector3(localPos.x + offset.x, localPos.y + offset.y);
        }
        
        public Vector2 GetFoundationOffset(GoodsEntity foundationEntity)
        {
            switch (foundationEntity.GetIntProperty(GoodsPropertyDef.Direct))
            {
                case DirectionDef.Left: return new Vector2(60f, 80f);
                case DirectionDef.Right: return new Vector2(10f, 40f);
                case DirectionDef.Top: return new Vector2(-40f, 70f);
                case DirectionDef.Bottom: return new Vector2(-40f, 100f);
            }

            return foundationEntity.Location;
        }

        private Vector3 CalcCastlePosition(GoodsEntity entity)
        {
            // For a castle, the target is the center of the tile one row above it, raised a
            // further 200 units in the rect.
            var tilesCenter = TilesUtils.GetTileCenter(new Vector2Int(entity.Location.x, entity.Location.y + 1));
            Vector2 screenPosition = vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera.WorldToScreenPoint(tilesCenter);
            
            var rectTransform = UIObject as RectTransform;
            if (rectTransform == null)
            {
                return Vector3.zero;
            }

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                rectTransform,
                screenPosition,
                vFrame.Core.Singletons.Singleton<global::Game.GameApp>.Instance().SceneCamera,
                out var localPos);

            return new Vector3(localPos.x, localPos.y + 200f);
        }

        /// <summary>
        /// Runs from the sequence's completion, just before the control recycles.
        /// </summary>
        private void BuildingPalaceToFoundation()
        {
            _goodsModule.PalaceMoveToFoundation(_entity, _targetEntityId);
        }

        protected override bool OnClose()
        {
            // Kill without completion does not fire onComplete, so closing mid-flight skips the
            // move to the foundation.
            _sequence?.Kill();
            _sequence = null;
            
            return base.OnClose();
        }
    }
}
