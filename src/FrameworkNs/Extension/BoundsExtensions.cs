/*
 * Picks a random point inside an axis-aligned box, drawing each coordinate separately between the
 * box's minimum and maximum.
 */
using UnityEngine;

namespace FrameworkNs.Extension
{
    public static class BoundsExtensions
    {
        /// <summary>
        /// A uniformly random point inside the box.
        /// </summary>
        public static Vector3 RandomPointInBounds(this Bounds bounds)
        {
            // UnityEngine's float Random.Range includes both ends, so a point can land on a face.
            return new Vector3(
                Random.Range(bounds.min.x, bounds.max.x),
                Random.Range(bounds.min.y, bounds.max.y),
                Random.Range(bounds.min.z, bounds.max.z));
        }
    }
}
