/*
 * Extension methods that set a NavMeshBuildSource's shape in place. The struct is taken by ref, so
 * the caller's own value changes and not a copy.
 */
using System.Runtime.CompilerServices;
using UnityEngine.AI;
using UnityEngine;

namespace ProjectSchoolNs.NavMeshNs
{
    public static class NavMeshUtil
    {
        /// <summary>
        /// 设置Mesh碰撞盒体积
        /// </summary>
        public static void SetShapeBox(this ref NavMeshBuildSource navMeshBuildSource,Vector3 size)
        {
            navMeshBuildSource.shape = NavMeshBuildSourceShape.Box;
            // Only shape and size change here; any sourceObject set earlier stays on the source.
            navMeshBuildSource.size = size;
        }
        
        /// <summary>
        /// 设置模型
        /// </summary>
        public static void SetShapeMesh(this ref NavMeshBuildSource navMeshBuildSource, Mesh mesh)
        {
            navMeshBuildSource.shape = NavMeshBuildSourceShape.Mesh;
            navMeshBuildSource.sourceObject = mesh;
        }
    }
}
