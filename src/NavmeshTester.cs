/*
 * MonoBehaviour holding two endpoints, two NavMesh paths, a corner list and a layer mask for path
 * tests; Start only creates NavMesh settings and empty containers.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AI;
using FrameworkNs;

public class NavmeshTester : MonoBehaviour
{
    /// <summary>
    /// Flags enum with one bit for each layer, l0 to l12 being 1 to 4096, so layers combine with |;
    /// for example, l0 | l2 is 5.
    /// </summary>
    [System.Flags]
    public enum NavmeshLayer
    {
        l0 = 1 << 0,
        l1 = 1 << 1,
        l2 = 1 << 2,
        l3 = 1 << 3,
        l4 = 1 << 4,
        l5 = 1 << 5,
        l6 = 1 << 6,
        l7 = 1 << 7,
        l8 = 1 << 8,
        l9 = 1 << 9,
        l10 = 1 << 10,
        l11 = 1 << 11,
        l12 = 1 << 12
    }

    public Transform from, to;
    public NavMeshPath path;
    public NavMeshPath path2;
    public List<Vector3> corners;
    public NavmeshLayer navmeshLayer;

    /// <summary>
    /// These read-only views return 0 while path is null.
    /// </summary>
    private NavMeshPathStatus status => path?.status ?? 0;
    private int cornerCount => path?.corners?.Length ?? 0;
    private float pathLength => path?.CalculateLength() ?? 0;
    /// <summary>
    /// Reads and writes the global NavMesh setting, so it affects every path search.
    /// </summary>
    private int iterationPerFrame
    {
        get { return NavMesh.pathfindingIterationsPerFrame; }
        set { NavMesh.pathfindingIterationsPerFrame = value; }
    }

    void Start()
    {
        NavMesh.CreateSettings();
        path = new NavMeshPath();
        path2 = new NavMeshPath();
        corners = new List<Vector3>();
    }
}
