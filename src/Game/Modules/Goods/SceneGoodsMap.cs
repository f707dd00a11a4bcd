/*
 * Records which entity occupies each grid cell of one scene, where each good covers a size-by-size
 * square whose minimum corner is its location. Every footprint method walks that square, so one
 * good is stored under several keys that all hold the same id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Hotfix.Game.Modules.Goods
{
    public class SceneGoodsMap
    {
        private readonly Dictionary<Vector2Int, ulong> _map = new Dictionary<Vector2Int, ulong>();

        /// <summary>
        /// Visits offsets 0 to size-1 on both axes; location (2,3) with size 2 gives (2,3), (2,4),
        /// (3,3) and (3,4). A size of 0 or less visits nothing.
        /// </summary>
        private static void Traverse(Vector2Int location, int size, Action<Vector2Int> action)
        {
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    Vector2Int key = location + new Vector2Int(x, y);
                    action?.Invoke(key);
                }
            }
        }

        public void Add(Vector2Int location, ulong entityId, int size)
        {
            Traverse(location, size, key =>
            {
                // Dictionary.Add throws ArgumentException if any cell is already occupied, whereas
                // Set overwrites.
                _map.Add(key, entityId);
            });
        }

        public void Remove(Vector2Int location, int size)
        {
            Traverse(location, size, key =>
            {
                _map.Remove(key);
            });
        }

        public void Set(Vector2Int location, ulong entityId, int size)
        {
            Traverse(location, size, key =>
            {
                _map[key] = entityId;
            });
        }

        /// <summary>
        /// Returns true as soon as any one cell of the square is occupied, not only when all are,
        /// so it works as an overlap test.
        /// </summary>
        public bool Contains(Vector2Int location, int size)
        {
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    Vector2Int key = location + new Vector2Int(x, y);
                    if (_map.ContainsKey(key))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Looks up only the single given cell, which can be any cell of a good's square, not just
        /// its location.
        /// </summary>
        public bool TryGetValue(Vector2Int location, out ulong entityId)
        {
            return _map.TryGetValue(location, out entityId);
        }

        public void Clear()
        {
            _map.Clear();
        }

        public IEnumerable<ulong> GetAllGoods()
        {
            // Distinct collapses the repeated ids of multi-cell goods, so each entity is listed
            // once.
            return _map.Values.Distinct();
        }
    }
}
