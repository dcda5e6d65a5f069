/*
 * Feeds extra navmesh build sources for one piece of furniture into its floor's navmesh build.
 * Register hooks AddModifiers onto the post-processing event of the floor manager for the
 * furniture's floor and asks the navmesh sub-module to rebuild that floor; Unregister detaches the
 * handler and rebuilds again. Init and after-move register, while before-move and destroy
 * unregister, so the handler leaves the old floor before the position changes and joins the new
 * one afterwards. AddModifiers turns each box collider and each mesh into a source with the
 * configured area, scaled by a single size factor.
 */
using System.Collections.Generic;
using FrameworkNs;
using Sirenix.Serialization;
using UnityEngine;
using UnityEngine.AI;

namespace ProjectSchoolNs.WorldNs
{
    public class FurnitureNavmeshModifier : FurnitureBehaviour
    {
        /// <summary>
        /// 另外一个 大小修整
        /// </summary>
        public float sizeFactor = 1;

        public Vector3 sizeFactor3 = Vector3.one;
        public BoxCollider[] colliders;
        public MeshFilter[] meshes;
        public int area;
        public int floorOffset;
        public bool useSizeFactor3;

        /// <summary>
        /// The floor is computed from the furniture's current position on every read, so Unregister
        /// has to run before the position changes, or it would detach from a different floor
        /// manager than the one it registered on.
        /// </summary>
        int floor { get => CurrentFurniture.pos.y + floorOffset; }

        protected override void OnInit()
        {
            base.OnInit();
            Register();
        }

        public override void OnFurnitureDestory()
        {
            Unregister();
            base.OnFurnitureDestory();
        }

        public override void OnFurnitureBeforeMove()
        {
            Unregister();
            base.OnFurnitureBeforeMove();
        }

        public override void OnFurnitureAfterMove()
        {
            base.OnFurnitureAfterMove();
            Register();
        }

        void Register()
        {
            Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(floor).Navmesh.OnPostProcessingBuildSourse += AddModifiers;
            // Rebuilds the floor so the sources added by AddModifiers take effect.
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor, false, true);
        }

        void Unregister()
        {
            Module<MapModule>.Instance.FloorViewSubModule.GetFloorManager(floor).Navmesh.OnPostProcessingBuildSourse -= AddModifiers;
            Module<MapModule>.Instance.NavMeshSubModule.UpdateNavMesh(floor, false, true);
        }

        void AddModifiers(List<NavMeshBuildSource> obj)
        {
            // Scaling uses either the per-axis sizeFactor3 or the uniform sizeFactor. For example,
            // sizeFactor 1.5 gives (1.5, 1.5, 1.5), which is then multiplied per axis by each
            // transform's lossyScale.
            Vector3 sFactor = Vector3.one;
            if (useSizeFactor3) sFactor =  Vector3.Scale(sFactor, sizeFactor3);
            else sFactor *= sizeFactor;

            // 类似nav障碍
            foreach (var col in colliders)
            {
                // Null entries in the array are skipped.
                if (col)
                {
                    NavMeshBuildSource modifier = new NavMeshBuildSource();
                    // The box center is in the collider's local space, and TransformPoint turns it
                    // into the world position used as the source origin.
                    Vector3 loacalPoint = col.transform.TransformPoint(col.center);
                    modifier.transform = Matrix4x4.TRS(loacalPoint, col.transform.rotation, Vector3.Scale(sFactor,col.transform.lossyScale));
                    modifier.area = area;
                    modifier.shape = NavMeshBuildSourceShape.Box;
                    // The size stays in local units because the TRS matrix already applies
                    // rotation and scale.
                    modifier.size = col.size;
                    obj.Add(modifier);
                }
            }


            // 类似 nav mesh modifier 的东西，实现绿化带，栏杆效果
            foreach (var col in meshes)
            {
                // Skips null filters and filters that have no shared mesh.
                if (col && col.sharedMesh)
                {
                    NavMeshBuildSource modifier = new NavMeshBuildSource();
                    // Mesh sources are placed at the transform's own position, because the mesh
                    // vertices are relative to it.
                    modifier.transform = Matrix4x4.TRS(col.transform.position, col.transform.rotation, Vector3.Scale(sFactor,col.transform.lossyScale));
                    modifier.area = area;
                    modifier.shape = NavMeshBuildSourceShape.Mesh;
                    modifier.sourceObject = col.sharedMesh;
                    // The size is taken from the mesh's local bounds, and the matrix scales it.
                    modifier.size = col.sharedMesh.bounds.size;
                    obj.Add(modifier);
                }
            }
        }
    }
}
