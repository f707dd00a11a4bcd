using UnityEngine;

namespace Game.Scenes
{
    /// <summary>
    /// Context of the GoodsViewMovingBegin and GoodsViewMoving events: which goods is dragged and
    /// the tile it is over.
    /// </summary>
    public class GoodsViewMovingContext
    {
        public ulong EntityId;
        public Vector2Int MovingLocation;

        public GoodsViewMovingContext(ulong entityId, Vector2Int movingLocation)
        {
            EntityId = entityId;
            MovingLocation = movingLocation;
        }
    }
}
