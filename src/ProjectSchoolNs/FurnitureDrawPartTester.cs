/*
 * Preview that draws a furniture prefab at several grid positions with GPU instancing, in edit
 * mode as well as play mode, without instantiating the prefab. CalculateFurnitureDrawConfigs
 * captures each part's mesh, material and transform once. Every Update then draws each captured
 * part at all build positions, rotated to face dir.
 */
using Zennerix;
using ProjectSchoolNs.WorldNs;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs
{
    [ExecuteInEditMode]
    public class FurnitureDrawPartTester : SerializedMonoBehaviour
    {
        public struct FurnitureDrawConfig
        {
            public Mesh mesh;
            public Matrix4x4 localMatrix;
            public Material mat;
        }

        public Furniture buildFurniture;
        public List<Vector3Int> BuildPosList;
        public FourDirAxis dir;

        public List<FurnitureDrawConfig> furnitureDrawConfigs;

        public void CalculateFurnitureDrawConfigs()
        {
            // The prefab is moved to the origin so the captured part matrices carry no world
            // offset.
            buildFurniture.prefab.transform.position = Vector3.zero;
            MeshFilter[] filters = buildFurniture.prefab.GetComponentsInChildren<MeshFilter>();
            MeshRenderer[] renderers = buildFurniture.prefab.GetComponentsInChildren<MeshRenderer>();
            furnitureDrawConfigs = new List<FurnitureDrawConfig>();
            for (int i = 0; i < filters.Length; i++)
            {
                FurnitureDrawConfig config = new FurnitureDrawConfig();
                config.mesh = filters[i].sharedMesh;
                // Filters and renderers are paired by index, so both arrays must line up part for
                // part.
                config.mat = renderers[i].sharedMaterial;
                config.localMatrix = filters[i].transform.localToWorldMatrix;
                furnitureDrawConfigs.Add(config);
            }
        }

        private List<Matrix4x4> matrix = new List<Matrix4x4>();
        private void Update()
        {
            RenderObject();

        }
        public void RenderObject()
        {
            Matrix4x4 mapRoot = TiledMapTransfrom.localToWorld;
            foreach (var item in furnitureDrawConfigs)
            {
                matrix.Clear();
                foreach (var buildPos in BuildPosList)
                {
                    var s = mapRoot;
                    var b = Matrix4x4.TRS(TiledMapTransfrom.GridPosToLocalPos(buildPos), Quaternion.Euler(DirToolKit.FourDirAxis2Euler(dir)), Vector3.one);
                    // The final matrix applies the map root, then the grid placement and rotation,
                    // then the part's own transform; the list is reused across parts and frames.
                    matrix.Add(s * b * item.localMatrix);
                }
                Graphics.DrawMeshInstanced(item.mesh, 0, item.mat, matrix);
            }
        }


    }
}
