using Game.Constant;
using Game.Scenes.Tiles;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game.Scenes
{
    /// <summary>
    /// A HUD button whose drag brings a tool (DragName: "Shovel", "Sell") onto the board: the drag
    /// raises OnDragSpawningStart when it starts, OnDragSpawningMoving as the pointer moves and
    /// OnDragSpawningEnd when it is let go, each with a DragSpawningContext (the pointer's point in
    /// the goods layer and the tile that holds it).
    /// </summary>
    public class DragSpawning : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        public string DragName;

        private Transform _goodsLayer;

        /// <summary>
        /// Makes the button drag the named tool.
        /// </summary>
        public static void Attach(Transform button, string dragName)
        {
            var drag = button.GetComponent<DragSpawning>();
            if (drag == null)
            {
                drag = button.gameObject.AddComponent<DragSpawning>();
            }
            drag.DragName = dragName;
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            var layer = GameObject.Find("Board/GoodsLayer");
            _goodsLayer = layer != null ? layer.transform : null;
            Dispatch(SysEventIdDef.OnDragSpawningStart, eventData);
        }

        public void OnDrag(PointerEventData eventData)
        {
            Dispatch(SysEventIdDef.OnDragSpawningMoving, eventData);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Dispatch(SysEventIdDef.OnDragSpawningEnd, eventData);
            _goodsLayer = null;
        }

        private void Dispatch(SysEventIdDef eventId, PointerEventData eventData)
        {
            if (_goodsLayer == null)
            {
                return;
            }

            var point = GoodsMovement.PointerLocalPosition(eventData, _goodsLayer);
            GameApp.Instance().GetEventDispatcher().DispatchEvent(eventId,
                new DragSpawningContext(DragName, point, TilesUtils.PositionToTileLocation(point)));
        }
    }
}
