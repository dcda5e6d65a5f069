/*
 * Sorts the faces of an input mesh into two groups, tested against `targetDir`. It exposes two
 * output meshes: `data` on output1 and `otherData` on output2. Both meshes are created and
 * registered only once and are cleared at the start of every run. Reading either output port runs
 * ProcessData again, which clears both meshes.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Serialization;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Split Face")]
    public class PD_SplitFace : ProceduralNodeBase
    {
        public enum SplitType
        {
            Normal,
            position,
            Range
        }

        [FormerlySerializedAs("layoutInput")]
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public ProceduralLink meshInput;

        [Output(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Multiple)]
        public ProceduralLink output1;

        [Output(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Multiple)]
        public ProceduralLink output2;

        /// <summary>
        /// The second output mesh is serialized but hidden, so it persists on the node between runs
        /// just as `data` does.
        /// </summary>
        [HideInInspector] public Mesh otherData;

        public Vector2 scale = Vector2.one;

        // predicate
        public Vector3 targetDir;
        /// <summary>
        /// A face goes into the first group when the dot product of its normal with targetDir is
        /// below this value. For example, with targetDir (0,1,0) and threshold 0.5, a wall with
        /// normal (1,0,0) scores 0 and goes into that group, while a floor scores 1 and does not.
        /// </summary>
        public float threshold;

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
            if (otherData == null)
            {
                otherData = new Mesh();
                otherData.indexFormat = IndexFormat.UInt32;

                if (Singleton<DynamicAssetManager>.HasInstance)
                {
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(otherData);
                }
            }

            otherData.Clear();

            List<Vector3> upFaceVertices = new List<Vector3>();
            List<Vector3> upFaceNormals = new List<Vector3>();
            List<Vector3> otherVertices = new List<Vector3>();
            List<Vector3> otherNormals = new List<Vector3>();
            List<Vector2> upFaceUVs = new List<Vector2>();
            List<Vector2> otherUVs = new List<Vector2>();
            List<Vector2> upFaceUVs2 = new List<Vector2>();
            List<Vector2> otherUVs2 = new List<Vector2>();
            List<int> upFaceTriangles = new List<int>();
            List<Vector2> otherTriangles = new List<Vector2>();
            // Face f is taken to use vertices 3f, 3f+1 and 3f+2, without looking up
            // input.triangles. This only matches the real faces when the triangles are stored as
            // sequential, unshared vertices.
            for (int faceIndex = 0; faceIndex < input.triangles.Length / 3; faceIndex++)
            {
                // Only the normal of the face's first vertex is tested.
                if (Vector3.Dot(input.normals[faceIndex * 3], targetDir) < threshold)
                {
                    for (int i = 0; i < 3; i++)//生成面
                    {
                        var index = faceIndex * 3 + i;
                        upFaceVertices.Add(input.vertices[index]);

                    }
                }
                else
                {
                    for (int i = 0; i < 3; i++)//生成面
                    {
                        var index = faceIndex * 3 + i;
                    }
                }
            }
        }


        /// <summary>
        /// 获取值
        /// </summary>
        protected override object OnGetValue(NodePort port)
        {
            if (port.fieldName == nameof(output1))
            {
                ProcessData();
                return data;
            }
            // Reading both outputs one after the other runs the split twice, and each run clears
            // both meshes again.
            if (port.fieldName == nameof(output2))
            {
                ProcessData();
                return otherData;
            }
            return null;
        }

        public override void DrawPreview(Transform transform)
        {
        }
    }
}
