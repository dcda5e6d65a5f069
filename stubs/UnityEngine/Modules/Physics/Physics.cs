// Stand-in for the Unity engine: colliders and Physics/Physics2D queries, computed against the enabled colliders' world bounds (no simulation).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public class Collider : Component
    {
        // every collider made, so that a query looks at colliders alone rather than at every object of the scenes
        internal static readonly List<Collider> s_All = new List<Collider>();
        public Collider() { s_All.Add(this); }
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        /// <summary>
        /// This is always null in this stub, whereas Unity gives the Rigidbody the collider is
        /// attached to, if any.
        /// </summary>
        public Component attachedRigidbody => null;
        /// <summary>The collider's box in world space.</summary>
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
        /// <summary>
        /// This stub measures to the world box, whereas Unity measures to the collider's real
        /// shape, so the two give different points for a sphere or a rotated box.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Physics.Hit(this, ray, maxDistance, out hitInfo);
        internal bool Live => enabled && gameObject != null && gameObject.activeInHierarchy;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public override Bounds bounds => Renderer.TransformBounds(new Bounds(center, size), transform);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public override Bounds bounds
        {
            get
            {
                var s = transform.lossyScale;
                float r = radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(r, r, r) * 2);
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public override Bounds bounds => sharedMesh != null ? Renderer.TransformBounds(sharedMesh.bounds, transform) : base.bounds;
    }

    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public Component rigidbody => null;
    }

    public class Collision
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Transform transform => collider != null ? collider.transform : null;
        public Vector3 relativeVelocity { get; internal set; }
    }

    public class ControllerColliderHit
    {
        public Collider collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
    }

    /// <summary>Queries over the world boxes of the enabled colliders in the loaded scenes.</summary>
    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;
        public const int IgnoreRaycastLayer = 4;
        /// <summary>
        /// Unity's Physics.queriesHitTriggers is a bool, whereas here it holds a
        /// QueryTriggerInteraction and only Ignore turns triggers off.
        /// </summary>
        public static QueryTriggerInteraction queriesHitTriggers { get; set; } = QueryTriggerInteraction.Collide;
        /// <summary>
        /// Nothing in this stub reads gravity, since no bodies are simulated, whereas in Unity it
        /// drives every Rigidbody.
        /// </summary>
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);

        private static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction q)
        {
            bool triggers = q == QueryTriggerInteraction.Collide || (q == QueryTriggerInteraction.UseGlobal && queriesHitTriggers != QueryTriggerInteraction.Ignore);
            Collider.s_All.RemoveAll(c => c.m_Destroyed);
            foreach (var c in Collider.s_All.ToArray())
                if (c.Live && (layerMask & (1 << c.gameObject.layer)) != 0 && (triggers || !c.isTrigger)) yield return c;
        }

        /// <summary>Slab test of the ray against the collider's world box; a ray starting inside hits at distance 0.</summary>
        internal static bool Hit(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            var b = c.bounds;
            Vector3 o = ray.origin, d = ray.direction.normalized, min = b.min, max = b.max;
            float tmin = 0f, tmax = maxDistance;
            // When the origin is inside the box, axis stays -1 and the normal stays zero, whereas
            // Unity's Physics.Raycast skips a collider its origin lies inside.
            int axis = -1; float sign = 0;
            for (int i = 0; i < 3; i++)
            {
                float oi = o[i], di = d[i];
                if (Mathf.Abs(di) < 1e-8f) { if (oi < min[i] || oi > max[i]) return false; continue; }
                float t1 = (min[i] - oi) / di, t2 = (max[i] - oi) / di;
                float s = -1;
                if (t1 > t2) { (t1, t2) = (t2, t1); s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                tmax = Mathf.Min(tmax, t2);
                if (tmin > tmax) return false;
            }
            var n = Vector3.zero;
            if (axis >= 0) n[axis] = sign;
            hit = new RaycastHit { point = o + d * tmin, distance = tmin, normal = n, collider = c };
            return true;
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            bool any = false;
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if (Hit(c, ray, maxDistance, out var h) && (!any || h.distance < hitInfo.distance)) { hitInfo = h; any = true; }
            return any;
        }
        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(ray, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(new Ray(origin, direction), out _, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var r = new List<RaycastHit>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction)) if (Hit(c, ray, maxDistance, out var h)) r.Add(h);
            return r.ToArray();
        }
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var all = RaycastAll(ray, maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var r = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction))
                if ((c.bounds.ClosestPoint(position) - position).sqrMagnitude <= radius * radius) r.Add(c);
            return r.ToArray();
        }
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var all = OverlapSphere(position, radius, layerMask, queryTriggerInteraction);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }
        /// <summary>
        /// This stub ignores orientation and keeps the box axis-aligned, whereas Unity rotates the
        /// query box by it.
        /// </summary>
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var box = new Bounds(center, halfExtents * 2);
            var r = new List<Collider>();
            foreach (var c in Candidates(layerMask, queryTriggerInteraction)) if (c.bounds.Intersects(box)) r.Add(c);
            return r.ToArray();
        }
        /// <summary>
        /// This does nothing here because queries read transforms directly, whereas Unity copies
        /// pending transform changes into the physics scene.
        /// </summary>
        public static void SyncTransforms() { }
    }

    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }

    public class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;
        public override Bounds bounds => Renderer.TransformBounds(new Bounds(offset, new Vector3(size.x, size.y, 0)), transform);
    }

    public class Joint2D : Behaviour { }

    public class Collision2D
    {
        public Collider2D collider { get; internal set; }
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public struct RaycastHit2D
    {
        public Vector2 point { get; set; }
        public Vector2 normal { get; set; }
        public float distance { get; set; }
        public float fraction { get; set; }
        public Collider2D collider { get; internal set; }
        public Transform transform => collider != null ? collider.transform : null;
        public static implicit operator bool(RaycastHit2D hit) => hit.collider != null;
    }

    public struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
        public ContactFilter2D NoFilter() { useTriggers = true; useLayerMask = false; layerMask = -1; return this; }
        public void SetLayerMask(LayerMask mask) { layerMask = mask; useLayerMask = true; }
        public void ClearLayerMask() { useLayerMask = false; }
        internal bool Accepts(Collider2D c) => (useTriggers || !c.isTrigger) && (!useLayerMask || (layerMask.value & (1 << c.gameObject.layer)) != 0);
    }

    /// <summary>2D queries against the enabled 2D colliders' boxes in the XY plane.</summary>
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = -5;

        public static int Raycast(Vector2 origin, Vector2 direction, ContactFilter2D contactFilter, List<RaycastHit2D> results, float distance = Mathf.Infinity)
        {
            results.Clear();
            var ray = new Ray(new Vector3(origin.x, origin.y, 0), new Vector3(direction.x, direction.y, 0));
            foreach (var c in Object.FindObjectsOfType<Collider2D>())
            {
                if (!c.isActiveAndEnabled || !contactFilter.Accepts(c)) continue;
                var b = c.bounds;
                b.SetMinMax(new Vector3(b.min.x, b.min.y, -1), new Vector3(b.max.x, b.max.y, 1));
                if (!b.IntersectRay(ray, out float d) || d > distance) continue;
                var p = ray.GetPoint(d);
                // This stub leaves the normal at zero, whereas Unity's RaycastHit2D carries the
                // surface normal at the hit point.
                results.Add(new RaycastHit2D { point = p, distance = d, fraction = float.IsInfinity(distance) ? 0 : d / distance, collider = c });
            }
            results.Sort((a, b) => a.distance.CompareTo(b.distance));
            return results.Count;
        }

        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = Mathf.Infinity, int layerMask = DefaultRaycastLayers)
        {
            // This stub always hits triggers, whereas Unity's overload follows
            // Physics2D.queriesHitTriggers.
            var filter = new ContactFilter2D { useTriggers = true };
            filter.SetLayerMask(layerMask);
            var r = new List<RaycastHit2D>();
            return Raycast(origin, direction, filter, r, distance) > 0 ? r[0] : default;
        }

        public static void SyncTransforms() { }
    }
}
