/*
 * Base for graph nodes that output GPU instance data instead of a mesh, plus a shared table that
 * maps a 4-bit mask to a canonical part state and a rotation.
 */
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [Node.NodeWidth(200)]
    public abstract class ProceduralInstanceNodeBase : Node
    {
        internal readonly InstanceData data = new InstanceData();


        public ProceduralGraph CurGraph
        {
            get
            {
                if (graph != null)
                    return graph as ProceduralGraph;
                return null;
            }
        }

        public virtual void DrawPreview(Transform transform)
        {
        }

        /// <summary>
        /// Empties both lists so each run starts fresh; ProceduralGraph.GenerateInstance calls this
        /// and then copies from data.
        /// </summary>
        public virtual void ProcessData()
        {
            data.InstanceObjects.Clear();
            data.bounds.Clear();
        }

        /// <summary>
        /// Returns a new empty object, not this node's data.
        /// </summary>
        public virtual InstanceData GetData()
        {
            return new InstanceData();
        }


        protected override object OnGetValue(NodePort port)
        {
            return base.OnGetValue(port);
        }


        /// <summary>
        /// Indexed 0 to 15 by a 4-bit mask; rotated variants fold into states 1, 3 and 7, e.g.
        /// masks 2, 4 and 8 (one bit each) become state 1 at 270, 90 and 180 degrees.
        /// </summary>
        public static readonly ProceduralPartMapping[] mapping = new ProceduralPartMapping[16];

        static ProceduralInstanceNodeBase()
        {
            // Every mask not overridden below, including 0, 6, 9 and 15, maps to itself with no
            // rotation.
            for (int i = 0; i < 16; i++)
            {
                mapping[i] = new ProceduralPartMapping(i, 0);
            }

            mapping[2] = new ProceduralPartMapping(1, 90 * 3);
            mapping[4] = new ProceduralPartMapping(1, 90 * 1);
            mapping[8] = new ProceduralPartMapping(1, 90 * 2);

            mapping[5] = new ProceduralPartMapping(3, 90 * 1);
            mapping[10] = new ProceduralPartMapping(3, 90 * 3);
            mapping[12] = new ProceduralPartMapping(3, 90 * 2);

            mapping[11] = new ProceduralPartMapping(7, 90 * 3);
            mapping[13] = new ProceduralPartMapping(7, 90 * 1);
            mapping[14] = new ProceduralPartMapping(7, 90 * 2);
        }
    }

    public struct ProceduralPartMapping
    {
        public int state;

        public float rotation;

        public ProceduralPartMapping(int state, float rotation)
        {
            this.state = state;
            this.rotation = rotation;
        }
    }
}
