/*
 * Turns a list of grid cells into a point-topology mesh, adding one vertex per DirToolKit.FourDir
 * entry for each cell, all at the cell's position with an up normal.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using XNode;
using System.Linq;
using UnityEngine.Rendering;

namespace Zennerix.Procedural
{
    public class PD_GridPointToMesh : ProceduralNodeBase
    {
        [Input(connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)] public List<Vector3Int> GridPoint;
        [Output(typeConstraint = TypeConstraint.Strict)] public ProceduralLink outputData;

        List<Vector3> vertex = new List<Vector3>();
        List<Vector3> normal = new List<Vector3>();
        List<int> indices = new List<int>();
        public override void ProcessData()
        {
            vertex.Clear();
            normal.Clear();
            indices.Clear();
            base.ProcessData();
            GridPoint = GetInputValue("GridPoint", GridPoint);
            data.indexFormat = (IndexFormat.UInt32);
            // dir is only used for counting, so a cell at (1,0,2) yields as many identical (1,0,2)
            // vertices as FourDir has entries.
            foreach (var point in GridPoint)
            {
                foreach (var dir in DirToolKit.FourDir)
                {
                    vertex.Add((Vector3)point);
                    normal.Add(Vector3.up);
                    // The index list counts up from zero, so each index names the vertex added
                    // alongside it.
                    indices.Add(indices.Count);
                }
            }
            data.SetVertices(vertex);
            data.SetNormals(normal);
            data.SetIndices(indices, MeshTopology.Points, 0);
        }
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == "outputData")
            {
                ProcessData();
                return data;
            }
            return null;
        }
    }
}
