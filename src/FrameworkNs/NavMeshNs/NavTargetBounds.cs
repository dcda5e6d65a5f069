using UnityEngine;

namespace FrameworkNs.NavMeshNs
{
    /// <summary>
    /// The area on an object that walkers head for: a box in the object's local space, of which
    /// a walker picks a random point on the box's floor level.
    /// </summary>
    public class NavTargetBounds : MonoBehaviour
    {
        [SerializeField]
        private Bounds bounds = new Bounds(Vector3.zero, Vector3.one);

        public Vector3 GetRandomPosition()
        {
            var local = new Vector3(
                Random.Range(bounds.min.x, bounds.max.x),
                bounds.center.y,
                Random.Range(bounds.min.z, bounds.max.z));
            return transform.TransformPoint(local);
        }
    }
}
