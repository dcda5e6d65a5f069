using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// Helpers for grid points.
    /// </summary>
    public static class VectorInt3Tool
    {
        /// <summary>
        /// The mean of the points (the zero vector for none).
        /// </summary>
        public static Vector3 Average(this IEnumerable<Vector3Int> points)
        {
            var sum = Vector3.zero;
            int count = 0;
            foreach (var point in points)
            {
                sum += (Vector3)point;
                count++;
            }
            return count == 0 ? sum : sum / count;
        }

        /// <summary>
        /// The point on the ground plane: (x, z).
        /// </summary>
        public static Vector2Int XZ(this Vector3Int point)
        {
            return new Vector2Int(point.x, point.z);
        }

        public static int3 ToInt3(this Vector3Int point)
        {
            return new int3(point.x, point.y, point.z);
        }

        /// <summary>
        /// A ground-plane offset (x, z) as a grid point on level 0.
        /// </summary>
        public static int3 ToInt3(this Vector2Int point)
        {
            return new int3(point.x, 0, point.y);
        }

        /// <summary>
        /// The grid point whose cell holds the position (each coordinate rounded down).
        /// </summary>
        public static int3 ToInt3(this Vector3 position)
        {
            return new int3(Mathf.FloorToInt(position.x), Mathf.FloorToInt(position.y), Mathf.FloorToInt(position.z));
        }

        /// <summary>
        /// The point one level up.
        /// </summary>
        public static Vector3Int Above(this Vector3Int point)
        {
            return point + Vector3Int.up;
        }

        /// <summary>
        /// The point one level down.
        /// </summary>
        public static Vector3Int Below(this Vector3Int point)
        {
            return point + Vector3Int.down;
        }
    }
}
