using UnityEngine;

namespace Game.Scenes
{
    /// <summary>
    /// Context of the drag-spawning events: a tool (named by DragName, e.g. "Shovel" or "Sell")
    /// dragged from the HUD onto the board. EndPoint is the tool's position in the goods layer and
    /// MovingLocation the tile under it.
    /// </summary>
    public class DragSpawningContext
    {
        public string DragName;
        public Vector3 EndPoint;
        public Vector2Int MovingLocation;

        public DragSpawningContext(string dragName, Vector3 endPoint, Vector2Int movingLocation)
        {
            DragName = dragName;
            EndPoint = endPoint;
            MovingLocation = movingLocation;
        }
    }
}
