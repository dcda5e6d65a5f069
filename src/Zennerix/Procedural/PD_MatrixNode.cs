/*
 * Applies a fixed 4×4 matrix to the vertices and normals of the incoming mesh. The result is
 * rebuilt each time the output port is read. When nothing is connected, a new empty mesh is
 * created and registered with the DynamicAssetManager if one exists, so the output is never null.
 */
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Matrix")]
    public class PD_MatrixNode : ProceduralNodeBase
    {
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public ProceduralLink inputData;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;

        public Matrix4x4 matrix;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            // `data` is set to the mesh object that comes from the input port. The edits below
            // therefore change that object itself, not a separate copy.
            data = GetInputValue<Mesh>(nameof(inputData));
            if(data==null)
            {
                data = new Mesh();
                if (Singleton<DynamicAssetManager>.HasInstance)
                {
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
                }
            }

            // Mesh.vertices and Mesh.normals return arrays rather than live views, so the
            // transformed arrays must be assigned back afterwards for the change to take effect.
            var verts = data.vertices;
            var normals = data.normals;
            for (var i = 0; i < verts.Length; i++)
            {
                verts[i] = matrix.MultiplyPoint(verts[i]);
                // Normals go through MultiplyVector, which skips translation, and they are not
                // renormalized afterwards. A scaling matrix therefore changes their length.
                // Vertices with no matching normal are left out of the normal update.
                if (normals != null && i < normals.Length)
                {
                    normals[i] = matrix.MultiplyVector(normals[i]);
                }
            }

            data.vertices = verts;
            data.normals = normals;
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
