/*
 * Base for graph nodes that output a Mesh in data, which ProcessData creates on first use and
 * clears on every run.
 */
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [Node.NodeWidth(200)]
    public abstract class ProceduralNodeBase : Node
    {
        [HideInInspector]
        public Mesh data;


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
            // The identity TRS leaves the transform's local-to-world matrix unchanged.
            Graphics.DrawMeshNow(data, transform.localToWorldMatrix * Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one));
        }

        public virtual void ProcessData()
        {
            if (data == null)
            {
                data = new Mesh();
                // 32-bit indices let the mesh exceed 65535 vertices.
                data.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                // Registered only when the dynamic asset manager instance exists; otherwise the
                // mesh is left unregistered.
                if (ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager.HasInstance)
                    ProjectSchoolNs.DynamicAssetNs.DynamicAssetManager.Instance.GlobalDynamicAssetProvider.Register(data);
            }

            data.Clear();
        }


        protected override object OnGetValue(NodePort port)
        {
            return base.OnGetValue(port);
        }
    }
}
