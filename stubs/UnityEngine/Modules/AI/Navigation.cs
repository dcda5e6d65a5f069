// Stand-in for the Unity engine: UnityEngine.AI. The walkable area is the box of each built NavMeshSurface, flat at its
// centre height; paths are straight lines on one surface, or go through one added link between two surfaces.
using System;
using System.Collections.Generic;

namespace UnityEngine.AI
{
    public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }
    public enum NavMeshBuildSourceShape { Mesh, Terrain, Box, Sphere, Capsule, ModifierBox }
    public enum NavMeshCollectGeometry { RenderMeshes, PhysicsColliders }
    public enum CollectObjects { All, Volume, Children }
    public enum ObstacleAvoidanceType { NoObstacleAvoidance, LowQualityObstacleAvoidance, MedQualityObstacleAvoidance, GoodQualityObstacleAvoidance, HighQualityObstacleAvoidance }

    public struct NavMeshHit
    {
        public Vector3 position { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public int mask { get; set; }
        public bool hit { get; set; }
    }

    public struct NavMeshBuildSource
    {
        public Matrix4x4 transform { get; set; }
        public Vector3 size { get; set; }
        public NavMeshBuildSourceShape shape { get; set; }
        public int area { get; set; }
        public Object sourceObject { get; set; }
        public Component component { get; set; }
    }

    public struct NavMeshBuildSettings
    {
        public int agentTypeID { get; set; }
        public float agentRadius { get; set; }
        public float agentHeight { get; set; }
        public float agentSlope { get; set; }
        public float agentClimb { get; set; }
    }

    public struct NavMeshLinkData
    {
        public Vector3 startPosition { get; set; }
        public Vector3 endPosition { get; set; }
        public float costModifier { get; set; }
        public bool bidirectional { get; set; }
        public float width { get; set; }
        public int area { get; set; }
        public int agentTypeID { get; set; }
    }

    public struct NavMeshLinkInstance
    {
        internal int m_Id;
        public bool valid => m_Id != 0 && NavMesh.s_Links.ContainsKey(m_Id);
        public Object owner { get; set; }
        public void Remove() => NavMesh.RemoveLink(this);
    }

    public struct OffMeshLinkData
    {
        public bool valid { get; internal set; }
        public Vector3 startPos { get; internal set; }
        public Vector3 endPos { get; internal set; }
        public OffMeshLink offMeshLink { get; internal set; }
    }

    public class NavMeshPath
    {
        internal Vector3[] m_Corners = Array.Empty<Vector3>();
        public Vector3[] corners => (Vector3[])m_Corners.Clone();
        public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;
        public int GetCornersNonAlloc(Vector3[] results)
        {
            int n = Math.Min(results.Length, m_Corners.Length);
            Array.Copy(m_Corners, results, n);
            return n;
        }
        public void ClearCorners() { m_Corners = Array.Empty<Vector3>(); status = NavMeshPathStatus.PathInvalid; }
    }

    /// <summary>The baked result of a surface: its walkable box and the sources collected for it.</summary>
    public class NavMeshData : Object
    {
        internal Bounds m_Bounds;
        internal List<NavMeshBuildSource> m_Sources = new List<NavMeshBuildSource>();
        public Bounds sourceBounds => m_Bounds;
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        internal static readonly Dictionary<int, NavMeshLinkData> s_Links = new Dictionary<int, NavMeshLinkData>();
        internal static readonly List<NavMeshData> s_Data = new List<NavMeshData>();
        private static int s_NextLink = 1;
        public static int pathfindingIterationsPerFrame { get; set; } = 100;
        public static float avoidancePredictionTime { get; set; } = 2f;

        public static NavMeshBuildSettings CreateSettings() => new NavMeshBuildSettings { agentRadius = 0.5f, agentHeight = 2f, agentSlope = 45f, agentClimb = 0.75f };

        public static NavMeshLinkInstance AddLink(NavMeshLinkData link)
        {
            int id = s_NextLink++;
            s_Links[id] = link;
            return new NavMeshLinkInstance { m_Id = id };
        }
        public static void RemoveLink(NavMeshLinkInstance handle) => s_Links.Remove(handle.m_Id);

        /// <summary>The nearest point of the walkable areas: the point clamped into each built box, at the box's floor height.</summary>
        private static bool Nearest(Vector3 p, out Vector3 best, out NavMeshData where)
        {
            best = default; where = null;
            float bestD = float.MaxValue;
            foreach (var d in s_Data)
            {
                var b = d.m_Bounds;
                var q = new Vector3(Mathf.Clamp(p.x, b.min.x, b.max.x), b.center.y, Mathf.Clamp(p.z, b.min.z, b.max.z));
                float dist = (q - p).sqrMagnitude;
                if (dist < bestD) { bestD = dist; best = q; where = d; }
            }
            return where != null;
        }

        /// <summary>
        /// The area mask is ignored, and every hit reports mask 1 with an upward normal; Unity
        /// samples only areas in the mask and reports the area of the polygon it hits.
        /// </summary>
        public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
        {
            hit = new NavMeshHit { position = new Vector3(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity), distance = float.PositiveInfinity };
            if (!Nearest(sourcePosition, out var q, out _)) return false;
            float d = (q - sourcePosition).magnitude;
            if (d > maxDistance) return false;
            hit = new NavMeshHit { position = q, normal = Vector3.up, distance = d, mask = 1, hit = true };
            return true;
        }

        /// <summary>The nearest point on the border of the walkable box that holds the position.</summary>
        public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask = AllAreas)
        {
            // Only the sides of the nearest box count as edges, so obstacles and inner borders are
            // never found, and the area mask is ignored.
            hit = default;
            if (!Nearest(sourcePosition, out var q, out var data)) return false;
            var b = data.m_Bounds;
            float[] gaps = { q.x - b.min.x, b.max.x - q.x, q.z - b.min.z, b.max.z - q.z };
            int i = Array.IndexOf(gaps, Mathf.Min(Mathf.Min(gaps[0], gaps[1]), Mathf.Min(gaps[2], gaps[3])));
            var e = i == 0 ? new Vector3(b.min.x, q.y, q.z) : i == 1 ? new Vector3(b.max.x, q.y, q.z) : i == 2 ? new Vector3(q.x, q.y, b.min.z) : new Vector3(q.x, q.y, b.max.z);
            var n = i == 0 ? Vector3.right : i == 1 ? Vector3.left : i == 2 ? Vector3.forward : Vector3.back;
            hit = new NavMeshHit { position = e, normal = n, distance = (e - sourcePosition).magnitude, mask = 1, hit = true };
            return true;
        }

        /// <summary>True, with the hit where the straight line first leaves the walkable area; false when it stays on it.</summary>
        public static bool Raycast(Vector3 sourcePosition, Vector3 targetPosition, out NavMeshHit hit, int areaMask)
        {
            // The line is walked in 0.1-unit samples from the start clamped onto its nearest box,
            // so the hit falls up to 0.1 short of the border and another surface counts as
            // outside; Unity traces the mesh exactly.
            hit = new NavMeshHit { position = targetPosition, distance = (targetPosition - sourcePosition).magnitude };
            if (!Nearest(sourcePosition, out var s, out var data)) { hit = new NavMeshHit { position = sourcePosition, hit = true }; return true; }
            var b = data.m_Bounds;
            float len = (targetPosition - s).magnitude;
            int steps = Math.Max(1, (int)(len / 0.1f));
            for (int i = 1; i <= steps; i++)
            {
                var p = Vector3.Lerp(s, targetPosition, (float)i / steps);
                if (p.x < b.min.x || p.x > b.max.x || p.z < b.min.z || p.z > b.max.z)
                {
                    var last = Vector3.Lerp(s, targetPosition, (float)(i - 1) / steps);
                    hit = new NavMeshHit { position = last, distance = (last - s).magnitude, normal = Vector3.up, hit = true };
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// No search is made: one surface gives a straight two-corner path, two surfaces need a
        /// single link whose ends snap to them, and anything else gives a partial path holding only
        /// the start; Unity searches the whole mesh, and the area mask is ignored here.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            path.ClearCorners();
            const float onMesh = 0.5f;
            if (!Nearest(sourcePosition, out var s, out var sd) || (s - sourcePosition).magnitude > onMesh) return false;
            if (!Nearest(targetPosition, out var t, out var td)) return false;
            bool targetOn = (t - targetPosition).magnitude <= onMesh;
            if (sd == td)
            {
                path.m_Corners = new[] { s, t };
                path.status = targetOn ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
                return true;
            }
            foreach (var l in s_Links.Values)
            {
                var ends = l.bidirectional ? new[] { (l.startPosition, l.endPosition), (l.endPosition, l.startPosition) } : new[] { (l.startPosition, l.endPosition) };
                foreach (var (a, z) in ends)
                {
                    if (Nearest(a, out var a2, out var ad) && ad == sd && Nearest(z, out var z2, out var zd) && zd == td)
                    {
                        path.m_Corners = new[] { s, a2, z2, t };
                        path.status = targetOn ? NavMeshPathStatus.PathComplete : NavMeshPathStatus.PathPartial;
                        return true;
                    }
                }
            }
            path.m_Corners = new[] { s };
            path.status = NavMeshPathStatus.PathPartial;
            return true;
        }
    }

    /// <summary>
    /// Bakes its volume (center and size around its transform) into NavMeshData. Build sources are collected from the
    /// OnPostProcessingBuildSourse listeners and kept with the data.
    /// </summary>
    public class NavMeshSurface : MonoBehaviour
    {
        public int agentTypeID { get; set; }
        public CollectObjects collectObjects { get; set; } = CollectObjects.All;
        public Vector3 size { get; set; } = new Vector3(10, 10, 10);
        public Vector3 center { get; set; } = new Vector3(0, 2, 0);
        public LayerMask layerMask { get; set; } = -1;
        public NavMeshCollectGeometry useGeometry { get; set; }
        public int defaultArea { get; set; }
        public NavMeshData navMeshData { get; set; }
        public event Action<List<NavMeshBuildSource>> OnPostProcessingBuildSourse;

        /// <summary>
        /// No scene geometry is collected: the sources are only what the listeners add, and
        /// collectObjects, layerMask, useGeometry, defaultArea and agentTypeID do not affect the
        /// result, unlike Unity's builder.
        /// </summary>
        private NavMeshData Bake()
        {
            var sources = new List<NavMeshBuildSource>();
            OnPostProcessingBuildSourse?.Invoke(sources);
            var d = navMeshData ?? new NavMeshData { name = name };
            d.m_Bounds = new Bounds(transform.TransformPoint(center), Vector3.Scale(size, transform.lossyScale));
            d.m_Sources = sources;
            return d;
        }

        public void BuildNavMesh()
        {
            RemoveData();
            navMeshData = Bake();
            AddData();
        }

        /// <summary>Rebakes now; the returned operation completes on the next frame.</summary>
        public AsyncOperation UpdateNavMesh(NavMeshData data)
        {
            // The rebuild happens at once and the given data becomes this surface's navMeshData;
            // Unity's UpdateNavMesh rebuilds that data in the background and leaves the property
            // alone.
            navMeshData = data;
            BuildNavMesh();
            return new AsyncOperation(_ => true);
        }

        public void AddData() { if (navMeshData != null && isActiveAndEnabled && !NavMesh.s_Data.Contains(navMeshData)) NavMesh.s_Data.Add(navMeshData); }
        public void RemoveData() { if (navMeshData != null) NavMesh.s_Data.Remove(navMeshData); }
        private void OnEnable() => AddData();
        private void OnDisable() => RemoveData();
    }

    public class NavMeshModifier : MonoBehaviour
    {
        public bool overrideArea { get; set; }
        public int area { get; set; }
        public bool ignoreFromBuild { get; set; }
    }

    /// <summary>A link component: while enabled, its two points are joined on the navmesh.</summary>
    public class NavMeshLink : MonoBehaviour
    {
        private NavMeshLinkInstance m_Instance;
        public Vector3 startPoint { get; set; } = new Vector3(0, 0, -2.5f);
        public Vector3 endPoint { get; set; } = new Vector3(0, 0, 2.5f);
        public float width { get; set; }
        public bool bidirectional { get; set; } = true;
        public int area { get; set; }
        public void UpdateLink() { OnDisable(); OnEnable(); }
        private void OnEnable() => m_Instance = NavMesh.AddLink(new NavMeshLinkData { startPosition = transform.TransformPoint(startPoint), endPosition = transform.TransformPoint(endPoint), width = width, bidirectional = bidirectional, area = area });
        private void OnDisable() => NavMesh.RemoveLink(m_Instance);
    }

    public class OffMeshLink : Behaviour
    {
        public Transform startTransform { get; set; }
        public Transform endTransform { get; set; }
        public bool biDirectional { get; set; } = true;
        public bool activated { get; set; } = true;
        public float costOverride { get; set; } = -1;
    }

    public class NavMeshObstacle : Behaviour
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        public bool carving { get; set; }
    }

    /// <summary>Walks its transform along the straight path to its destination at its speed, in Update.</summary>
    public class NavMeshAgent : Behaviour
    {
        private readonly NavMeshPath m_Path = new NavMeshPath();
        private int m_Corner;
        public float speed { get; set; } = 3.5f;
        public float angularSpeed { get; set; } = 120f;
        public float acceleration { get; set; } = 8f;
        public float stoppingDistance { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public bool updatePosition { get; set; } = true;
        public bool updateRotation { get; set; } = true;
        public bool autoBraking { get; set; } = true;
        public bool isStopped { get; set; }
        public int areaMask { get; set; } = NavMesh.AllAreas;
        public ObstacleAvoidanceType obstacleAvoidanceType { get; set; }
        public Vector3 velocity { get; set; }
        public Vector3 destination { get; private set; }
        public bool hasPath => m_Path.m_Corners.Length > 0 && m_Corner < m_Path.m_Corners.Length;
        /// <summary>
        /// Paths are computed synchronously in SetDestination, so this is always false, while Unity
        /// reports true until its background search ends.
        /// </summary>
        public bool pathPending => false;
        public bool isOnNavMesh => isActiveAndEnabled && NavMesh.SamplePosition(transform.position, out _, 0.5f, areaMask);
        public bool isOnOffMeshLink => false;
        public OffMeshLinkData currentOffMeshLinkData => default;
        public NavMeshPath path => m_Path;
        public NavMeshPathStatus pathStatus => m_Path.status;
        /// <summary>
        /// Here this is the transform; Unity keeps a separate simulated position.
        /// </summary>
        public Vector3 nextPosition { get => transform.position; set => transform.position = value; }
        public Vector3 steeringTarget => hasPath ? m_Path.m_Corners[m_Corner] : transform.position;
        public float remainingDistance
        {
            get
            {
                if (!hasPath) return 0;
                float d = (m_Path.m_Corners[m_Corner] - transform.position).magnitude;
                for (int i = m_Corner + 1; i < m_Path.m_Corners.Length; i++) d += (m_Path.m_Corners[i] - m_Path.m_Corners[i - 1]).magnitude;
                return d;
            }
        }

        public bool SetDestination(Vector3 target)
        {
            destination = target;
            if (!NavMesh.CalculatePath(transform.position, target, areaMask, m_Path)) return false;
            m_Corner = m_Path.m_Corners.Length > 1 ? 1 : 0;
            return true;
        }
        public bool SetPath(NavMeshPath path)
        {
            m_Path.m_Corners = path.corners; m_Path.status = path.status; m_Corner = 0;
            destination = m_Path.m_Corners.Length > 0 ? m_Path.m_Corners[m_Path.m_Corners.Length - 1] : transform.position;
            return m_Path.m_Corners.Length > 0;
        }
        public bool CalculatePath(Vector3 targetPosition, NavMeshPath path) => NavMesh.CalculatePath(transform.position, targetPosition, areaMask, path);
        public void ResetPath() { m_Path.ClearCorners(); m_Corner = 0; velocity = Vector3.zero; }
        public bool Warp(Vector3 newPosition)
        {
            if (!NavMesh.SamplePosition(newPosition, out var hit, 1f, areaMask)) return false;
            transform.position = hit.position;
            ResetPath();
            return true;
        }
        /// <summary>
        /// The offset is applied without being kept on the navmesh, unlike Unity's Move.
        /// </summary>
        public void Move(Vector3 offset) => transform.position += offset;
        public void Stop() => isStopped = true;
        public void Resume() => isStopped = false;

        /// <summary>
        /// Movement here is at constant speed with instant turning; acceleration, angularSpeed,
        /// autoBraking, radius and avoidance have no effect, unlike Unity, and a velocity set from
        /// outside is overwritten every frame.
        /// </summary>
        private void Update()
        {
            if (isStopped || !hasPath) { velocity = Vector3.zero; return; }
            float step = speed * Time.deltaTime;
            var pos = transform.position;
            while (hasPath && step > 0)
            {
                var target = m_Path.m_Corners[m_Corner];
                bool last = m_Corner == m_Path.m_Corners.Length - 1;
                float dist = (target - pos).magnitude - (last ? stoppingDistance : 0);
                if (dist <= step)
                {
                    pos = last ? Vector3.MoveTowards(pos, target, Mathf.Max(0, dist)) : target;
                    step -= Mathf.Max(0, dist);
                    if (last) { m_Path.m_Corners = Array.Empty<Vector3>(); m_Corner = 0; break; }
                    m_Corner++;
                }
                else { pos = Vector3.MoveTowards(pos, target, step); step = 0; }
            }
            velocity = Time.deltaTime > 0 ? (pos - transform.position) / Time.deltaTime : Vector3.zero;
            var flat = new Vector3(velocity.x, 0, velocity.z);
            if (updateRotation && flat.sqrMagnitude > 1e-6f) transform.rotation = Quaternion.LookRotation(flat);
            if (updatePosition) transform.position = pos;
        }
    }
}
