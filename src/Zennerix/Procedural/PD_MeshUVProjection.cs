/*
 * Copies the input mesh and writes a planar UV projection into channel 0. It treats the mesh as a
 * run of four-vertex quads along a ribbon. For each quad, a local frame is built from the quad's
 * end points and normals. Each of the quad's vertices is transformed into that frame, and its x
 * and y become the UV, multiplied by `scale`. The output is rebuilt each time the output port is
 * read.
 */
using System;
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//RaibbonUVFixProjection")]
    public class PD_MeshUVProjection : ProceduralNodeBase
    {
        [FormerlySerializedAs("layoutInput")]
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public ProceduralLink meshInput;

        [Output(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;

        public Vector2 scale = Vector2.one;

        public Material testMat;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            var input = GetInputValue<Mesh>(nameof(meshInput));
            //初始化
            if (data == null)
            {
                data = new Mesh();
                data.indexFormat = IndexFormat.UInt32;

                if (Singleton<DynamicAssetManager>.HasInstance)
                {
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
                }
            }

            data.Clear();
            // The output becomes the copy of the input, so the UVs are written onto that copy.
            data = ProceduralUtility.CopyMesh(input);
            var newUV = new Vector3[input.vertexCount];

            // Vertices are grouped into consecutive blocks of four. Any leftover vertices past the
            // last full block keep a UV of zero.
            for (int i = 0; i < input.vertexCount / 4; i++)
            {
                //获取条带端口
                var pos = (input.vertices[i * 4] + input.vertices[i * 4 + 3]) / 2f;
                //获取条带法线
                var normal = (input.normals[i * 4] + input.normals[i * 4 + 2]) / 2f;

                //获取条带方向
                var forward = input.vertices[i * 4] - input.vertices[i * 4 + 3];


                // The cross product gives an in-plane axis perpendicular to the v0→v3 edge. It is
                // used as the frame's up axis, while the averaged normal becomes the frame's
                // forward axis.
                forward = Vector3.Cross(forward, -normal);

                //生成条带空间转换矩阵
                var rot = Quaternion.LookRotation(normal, forward.normalized);
                // The inverse of the frame's TRS maps world positions into quad-local space. For
                // example, on a flat strip with v0 at (0,0,0), v3 at (1,0,0) and normals pointing
                // up, v0 maps to x = 0.5 and v3 maps to x = -0.5.
                var matrix = Matrix4x4.TRS(pos, rot, Vector3.one).inverse;

                for (int j = 0; j < 4; j++)
                {
                    //将原mesh的三角点转到目标空间
                    int index = i * 4 + j;
                    // Only x and y of the local point are used; the local z, which is the distance
                    // along the normal, is dropped.
                    var target = matrix.MultiplyPoint(input.vertices[index]);

                    //赋值
                    newUV[index] = (Vector2) target * scale;
                }
            }

            // The UVs are stored as Vector3 with z = 0, since each value comes from a Vector2.
            data.SetUVs(0, newUV);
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
    }
}
