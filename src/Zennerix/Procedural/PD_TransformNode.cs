/*
 * Moves, rotates and scales the incoming mesh in place. The position, rotation and scale come from
 * ports when those are connected, and from the inspector fields otherwise. The output is rebuilt
 * each time the output port is read.
 */
using FrameworkNs;
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Transform")]
    public class PD_TransformNode : ProceduralNodeBase
    {
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public ProceduralLink inputData;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        public Vector3 Position;

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        public Vector3 Rotation;

        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        public Vector3 Scale = Vector3.one;

        /// <summary>
        /// Working buffers and the last matrix built, kept on the node between calls.
        /// </summary>
        private Vector3[] v;
        private Vector3[] n;
        private Matrix4x4 matrix;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            // When the input is unconnected, the mesh already in `data` is used again, so repeated
            // calls keep adding the same transform to it.
            data = GetInputValue<Mesh>("inputData", data);
            Position = GetInputValue(nameof(Position), Position);
            Rotation = GetInputValue(nameof(Rotation), Rotation);
            Scale = GetInputValue(nameof(Scale), Scale);

            // Rotation is given as Euler angles in degrees. Example: with Position (0,1,0) and
            // Scale (2,2,2), vertex (1,0,0) becomes (2,1,0), and normal (0,1,0) becomes (0,2,0)
            // because normals are not renormalized.
            matrix = Matrix4x4.TRS(Position, Quaternion.Euler(Rotation), Scale);
            v = data.vertices;
            n = data.normals;

            for (int i = 0; i < v.Length; i++)
            {
                v[i] = matrix.MultiplyPoint(v[i]);
                if (n != null && i < n.Length)
                {
                    n[i] = matrix.MultiplyVector(n[i]);
                }
            }

            // The arrays are assigned back because Mesh.vertices and Mesh.normals return copies.
            data.vertices = v;
            data.normals = n;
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
