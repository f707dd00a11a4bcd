using System;
using UnityEngine;

namespace Game.Scenes.Tiles
{
    /// <summary>
    /// Grid math of the board, in the goods layer's local space. Tiles are diamonds of an
    /// isometric grid, TileWidth wide and TileHeight high; a tile's origin is its left corner and
    /// its centre lies half a tile width to the right of it (GoodsDef.CenterOffsetScene). The x
    /// axis of the grid runs up and to the right, the y axis down and to the right, starting at the
    /// default origin (the board's "Origin" object).
    /// </summary>
    public static class TilesUtils
    {
        public const float TileWidth = 2.77f;
        public const float TileHeight = TileWidth / 2f;

        private const float HalfWidth = TileWidth / 2f;
        private const float HalfHeight = TileHeight / 2f;

        /// <summary>
        /// A point on a tile's left corner counts as that tile's, though float error may put it a
        /// hair outside.
        /// </summary>
        private const float Epsilon = 1e-3f;

        private static Vector2 _origin = Vector2.zero;

        /// <summary>
        /// Sets the position of tile (0, 0)'s origin.
        /// </summary>
        public static void SetDefaultOrigin(Vector3 origin)
        {
            _origin = new Vector2(origin.x, origin.y);
        }

        /// <summary>
        /// Position of the tile's left corner, where a goods of that tile is placed.
        /// </summary>
        public static Vector2 GetTileOrigin(this Vector2Int location)
        {
            return new Vector2(
                _origin.x + (location.x + location.y) * HalfWidth,
                _origin.y + (location.x - location.y) * HalfHeight);
        }

        /// <summary>
        /// Position of the tile's centre.
        /// </summary>
        public static Vector2 GetTileCenter(this Vector2Int location)
        {
            var origin = GetTileOrigin(location);
            return new Vector2(origin.x + HalfWidth, origin.y);
        }

        /// <summary>
        /// The tile that contains the position; the inverse of GetTileOrigin and GetTileCenter.
        /// </summary>
        public static Vector2Int PositionToTileLocation(Vector2 position)
        {
            var u = (position.x - _origin.x) / HalfWidth;
            var v = (position.y - _origin.y) / HalfHeight;
            var x = (u + v) / 2f;
            var y = (u - v) / 2f;
            return new Vector2Int((int)Math.Floor(x + Epsilon), (int)Math.Floor(y + Epsilon));
        }
    }
}
