/*
 * Builds one combined tile mesh from a set of grid cells using marching-squares configurations.
 * ProcessData first pulls the 16 tile meshes and the grid points from their ports. It then expands
 * each cell into a Scale×Scale block of sub-cells, grown by `expand` on every side.
 * ProceduralUtility.GenMarchingSquareTiled turns those sub-cells into placements that carry a
 * config and a point. Each config selects a tile mesh, which is placed at the point shrunk by
 * 1/Scale and shifted by `offset`. All placements are merged into `data` with CombineMeshes, which
 * is rebuilt whenever the output port is read.
 */
using System;
using System.Collections.Generic;
using FrameworkNs.UtilitiesNs;
using UnityEngine;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData/MarchingSquare")]
    [NodeWidth(300)]
    public class PD_MarchingSquare : ProceduralNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        public List<Vector3Int> GridPoint;

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.None, dynamicPortList = true)]
        public Mesh[] tiled;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        public ProceduralLink outputData;

        public float offset;

        public int expand;

        /// <summary>
        /// The setter fills `tiled` from the children of a Transform, and the getter always returns
        /// null. At most the first 16 children are read, and the slot for each child comes from the
        /// part of its name after the last "_".
        /// </summary>
        public Transform partsRoot
        {
            get
            {
                return null;
            }
            set
            {
                tiled = new Mesh[16];
                for (int i = 0; i < Mathf.Min(value.childCount, 16); i++)
                {
                    var child = value.GetChild(i);

                    var name = child.name.Split("_");
                    if (name.Length > 1)
                    {
                        // For example, a child named "Tile_5" goes to slot 5. int.Parse throws if
                        // that part is not a number, and the array write throws if the number is
                        // outside 0–15.
                        var index = int.Parse(name[name.Length - 1]);
                        var mesh = child.GetComponent<MeshFilter>();

                        tiled[index] = mesh.sharedMesh;
                    }
                }
            }
        }

        /// <summary>
        /// Subdivision factor. Each input cell becomes Scale×Scale sub-cells, and each placed tile
        /// is shrunk by 1/Scale, so the overall footprint stays in grid units.
        /// </summary>
        public int Scale = 1;
        private List<Vector3Int> ScaledGridPointList = new();
        private List<CombineInstance> combineInstances = new();

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            for (int i = 0; i < tiled.Length; i++)
            {
                tiled[i] = GetInputValue("tiled " + i, tiled[i]);
            }

            GridPoint = GetInputValue("GridPoint", GridPoint);

            ScaledGridPointList.Clear();
            foreach (var item in GridPoint)
            {
                // Example: with Scale = 2 and expand = 1, x and z each run from -1 to 2. That
                // gives 16 sub-points for each cell, and cell (3,0,4) spans x 5..8 and z 7..10.
                for (var x = -expand; x < Scale + expand; x++)
                {
                    for (var z = -expand; z < Scale + expand; z++)
                    {
                        ScaledGridPointList.Add(item * Scale + new Vector3Int(x, 0, z));
                    }
                }
            }
            
            base.ProcessData();


            var result = ProceduralUtility.GenMarchingSquareTiled(ScaledGridPointList);

            // When no tiles are generated, the method returns before combining, and `data` is left
            // as base.ProcessData left it.
            if (result.Count <= 0)
            {
                return;
            }

            combineInstances.Clear();

            combineInstances.ExpansionCapacity(result.Count);

            var size = Vector3.one * (1f / Scale);
            var offsetVec = new Vector3(1, 0, 1) * offset;

            for (var i = 0; i < result.Count; i++)
            {
                // The config value is used directly as an index into `tiled`. Slots with no mesh
                // assigned are skipped, so they produce no geometry.
                var mesh = tiled[result[i].config];
                if (mesh == null)
                {
                    continue;
                }

                // Example: with Scale = 2, offset = 0.5 and point (5,0,7), the tile is placed at
                // (3, 0, 4) after scaling the point by 0.5 and adding (0.5, 0, 0.5). The tile mesh
                // itself is scaled through mulVector3 by the same 0.5.
                var newCombine = new CombineInstance()
                {
                    mesh = mesh,
                    transform = Matrix4x4.TRS(offsetVec + ((Vector3) result[i].point).mulVector3(size), Quaternion.identity,
                        Vector3.one.mulVector3(size))
                };
                combineInstances.Add(newCombine);
            }

            // CombineMeshes is only called when at least one tile has a mesh.
            if (combineInstances.Count > 0)
            {
                data.CombineMeshes(combineInstances.ToArray());
            }
        }

        /// <summary>
        /// 获取值
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == nameof(outputData))
            {
                ProcessData();
                return data;
            }

            return null;
        }

        public override void DrawPreview(Transform transform)
        {
        }
    }
}
