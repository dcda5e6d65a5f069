using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// An axis-aligned box placed in the scene: center and size are in the object's local space,
    /// offset by its world position. ClosestPoint clamps a point into the box.
    /// </summary>
    public class BoundsBase : MonoBehaviour
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        public Bounds WorldBounds => new Bounds(transform.position + center, size);

        /// <summary>
        /// The point itself when inside, else the nearest point on the box.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 point)
        {
            return WorldBounds.ClosestPoint(point);
        }
    }
}
