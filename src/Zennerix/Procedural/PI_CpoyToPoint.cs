/*
 * Turns grid points from the input port into GPU instance records for an XNode procedural graph.
 * ProcessData refreshes each geometry selector and runs the base processing. It then reads the
 * input as a map from grid cell to GridData, where each cell's id picks a selector, or else as a
 * plain list of cells that all use the first selector. Each point whose selector has a config adds
 * one GPUInstancingObject to data.InstanceObjects.
 */
using ProjectSchoolNs.GPUInstanceNs;
using System.Collections.Generic;
using XNode;
using UnityEngine;
using static ProceduralUtility;

namespace Zennerix.Procedural
{
    [Node.NodeWidth(300)]
    public class PI_CpoyToPoint : ProceduralInstanceNodeBase
    {
        [Input(ShowBackingValue.Unconnected, ConnectionType.Multiple)] public ProceduralLink GridPointLink;
        [Output(ShowBackingValue.Never, ConnectionType.Override, TypeConstraint.Strict)] public ProceduralLink outputData;

        public GEOPartSelecter[] geoPart;
        public int textureOffset;
        public int materialId;
        public float scale = 1;
        public Vector3 offset;
        public Vector4 rotation;
        public bool useOffsetMatrix;
        public Matrix4x4 offsetTransform;
        public override void ProcessData()
        {
            // The null test sits in the loop condition, so a null array skips the refresh instead
            // of throwing.
            for (int i = 0; geoPart != null && i < geoPart.Length; i++)
            {
                geoPart[i].RefreshGeo();
            }
            base.ProcessData();
            // With no selectors there is nothing to place, so the node stops after the base
            // processing.
            if (geoPart == null || geoPart.Length == 0) return;
            var gird = GetInputValue<Dictionary<Vector3Int, ProceduralUtility.GridData>>("GridPointLink");
            if (gird != null && gird.Count > 0)
            {
                foreach (var item in gird)
                {
                    // The cell's id indexes the selector array, so an id of 2 uses geoPart[2].
                    var geoMessage = geoPart[item.Value.id];
                    var geoRange = new Vector4(geoMessage.tempPart.GeoRange.x, geoMessage.tempPart.GeoRange.y, 17, 0);
                    if (geoMessage.config != null)
                    {
                        // Position is the cell key plus offset, so key (3,0,1) with offset
                        // (0,0.5,0) gives (3,0.5,1).
                        var inst = new GPUInstancingObject(geoMessage.config.ControlID, geoRange, item.Key + offset, rotation, new Vector4(0.5f, 0.5f, 0.5f, textureOffset));
                        // Scale is written into the w component of PosCfg after construction.
                        inst.PosCfg.w = scale;
                        inst.materialID = materialId;
                        // Without the flag, the stored offsetTransform is ignored and identity is
                        // used.
                        if(useOffsetMatrix)
                        {
                            inst.offsetTransform = offsetTransform;
                        }
                        else
                        {
                            inst.offsetTransform = Matrix4x4.identity;
                        }
                        data.InstanceObjects.Add(inst);
                    }
                }
            }
            else
            {
                // Runs when the map is null or empty, reading the same port as a list of cells.
                var GridIndex = GetInputValue<List<Vector3Int>>("GridPointLink");
                if (GridIndex != null)
                {
                    foreach (var item in GridIndex)
                    {
                        // List input carries no id, so every point uses the first selector.
                        var geoRange = new Vector4(geoPart[0].tempPart.GeoRange.x, geoPart[0].tempPart.GeoRange.y, 17, 0);
                        if (geoPart[0].config != null)
                        {
                            var inst = new GPUInstancingObject(geoPart[0].config.ControlID, geoRange, item + offset, rotation, new Vector4(0.5f, 0.5f, 0.5f, textureOffset));
                            inst.PosCfg.w = scale;
                            inst.materialID = materialId;
                            if(useOffsetMatrix)
                            {
                                inst.offsetTransform = offsetTransform;
                            }
                            else
                            {
                                inst.offsetTransform = Matrix4x4.identity;
                            }
                            data.InstanceObjects.Add(inst);
                        }
                    }

                }
            }
        }
        // Return the correct value of an output port when requested
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == "outputData")
            {
                // The instances are rebuilt on each request for this port.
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
