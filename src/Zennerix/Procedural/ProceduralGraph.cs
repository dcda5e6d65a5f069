/*
 * Node graph asset that builds either a mesh or a set of GPU instances from one output node chosen
 * by OutputNodeId. Callers pass a property set to Generate or GenerateInstance, which store it as
 * RuntimePorperty so nodes can read it through Porperty, then process the output node and copy out
 * its result. The output node's type decides the graph's type, and DrawPreview forwards to
 * whichever node is marked for preview.
 */
using System;
using System.Collections.Generic;
using Zennerix;
using Zennerix.Common;
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [CreateAssetMenu(fileName = "New ProceduralGraph", menuName = "DataTable/Procedural/ProceduralGraph")]
    public class ProceduralGraph : NodeGraph
    {
        public enum ProceduralType
        {
            mesh,
            gpuinstance,
            error
        }

        public Guid guid;

        public DynamicPorperty templetePorperty;

        /// <summary>
        /// Returns the caller-supplied runtime set when present, otherwise the template;
        /// RuntimePorperty stays set after a generate call until the next call replaces it.
        /// </summary>
        public DynamicPorperty Porperty
        {
            get
            {
                if (RuntimePorperty != null)
                    return RuntimePorperty;
                return templetePorperty;
            }
        }

        public DynamicPorperty RuntimePorperty;

        public int OutputNodeId;

        /// <summary>
        /// A mesh output node takes precedence over an instance node; an OutputNodeId past the end
        /// of nodes gives error.
        /// </summary>
        public ProceduralType type
        {
            get
            {
                if (nodes.Count > OutputNodeId)
                {
                    if (OutputNode != null)
                        return ProceduralType.mesh;
                    if (OutputInstanceNode != null)
                        return ProceduralType.gpuinstance;
                    return ProceduralType.error;
                }

                return ProceduralType.error;
            }
        }

        public ProceduralNodeBase OutputNode
        {
            get
            {
                if (nodes.Count > OutputNodeId && nodes[OutputNodeId] is ProceduralNodeBase outNode)
                    return outNode;
                return null;
            }
        }

        public ProceduralInstanceNodeBase OutputInstanceNode
        {
            get
            {
                if (nodes.Count > OutputNodeId && nodes[OutputNodeId] is ProceduralInstanceNodeBase outNode)
                    return outNode;
                return null;
            }
        }

        public void GenerateInstance(InstanceData data, DynamicPorperty porperty)
        {
            RuntimePorperty = porperty;
            if (OutputInstanceNode != null)
            {
                OutputInstanceNode.ProcessData();


                // Appends without clearing, so the caller must empty data first, as
                // ProceduralRenderer does.
                data.InstanceObjects.AddRange(OutputInstanceNode.data.InstanceObjects);
                data.bounds.AddRange(OutputInstanceNode.data.bounds);
            }
        }

        public Mesh Generate(Mesh mesh, DynamicPorperty porperty)
        {
            RuntimePorperty = porperty;
            //找到输出节点,这里先假设有个特定输出节点
            if (OutputNode != null)
            {
                OutputNode.ProcessData();

                // Returns a new copy rather than filling the passed mesh; with no mesh output node
                // the passed mesh comes back unchanged.
                mesh = ProceduralUtility.CopyMesh(OutputNode.data);
                mesh.RecalculateBounds();
            }

            return mesh;
        }


        public void DrawPreview(Transform transform)
        {
            if (PreviewNode != null)
            {
                (PreviewNode as ProceduralNodeBase)?.DrawPreview(transform);
                (PreviewNode as ProceduralInstanceNodeBase)?.DrawPreview(transform);
            }
        }

        public Material[] materials;

        public Node PreviewNode;
    }
}
