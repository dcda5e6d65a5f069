/*
 * Resamples a polyline so its points are evenly spaced by `Step` along its length. The path is
 * read from sub-mesh 0 of the input mesh. The output is a new LineStrip mesh whose normals run
 * along the line, and it is rebuilt each time the output port is read. The spacing carries over
 * from one segment to the next, so samples do not restart at each corner.
 */
using System.Collections.Generic;
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Resample Line")]
    public class PD_ResampleLine : ProceduralNodeBase
    {
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override)]
        public ProceduralLink inputData;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;

        public float Step;
        public bool keepLine;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            Mesh source = GetInputValue<Mesh>("inputData");
            // A fresh mesh is made when the output would be the input mesh itself, so clearing it
            // below never erases the source.
            if (data == null || data == source)
            {
                data = new Mesh();
                if (Singleton<DynamicAssetManager>.HasInstance)
                {
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
                }
            }

            // A non-positive step is replaced with 0.1, and this change is written back to the
            // serialized field.
            if (Step <= 0)
            {
                Step = 0.1f;
            }

            List<Vector3> vertices = new List<Vector3>();

            // The indices of submesh 0 are read in order as the path, one segment per consecutive
            // index pair. An unconnected input gives an empty path.
            int[] indes = source ? source.GetIndices(0) : new int[0];
            //生成新的线段的路径
            //记录当前已经完成到的长度
            float currentDistance = 0;
            //现在距离采样尾巴距离
            float currentTail = 0;
            float final = 0;

            for (int i = 0; i < indes.Length - 1; i++)
            {
                Vector3 position1 = source.vertices[indes[i]];
                Vector3 position2 = source.vertices[indes[i + 1]];
                float distance = Vector3.Distance(position1, position2);
                final += distance;
                //循环插入点
                while (currentTail < distance)
                {
                    //插入点
                    vertices.Add(Vector3.Lerp(position1, position2, currentTail / distance));
                    //更新当前已经走过的路程
                    currentTail += Step;
                    //更新长度
                    currentDistance += Step;
                }

                // With keepLine, the end of each segment is also added, so the original corner
                // points stay in the output.
                if (keepLine)
                {
                    vertices.Add(Vector3.Lerp(position1, position2, 1));
                    currentTail += distance - currentTail;
                    currentDistance += distance - currentTail;
                }

                // The carry-over is how far past the current segment's end the next sample lies.
                // Example with Step 0.4 and two segments of length 1: samples fall at 0, 0.4 and
                // 0.8, the carry becomes 1.2 − 1 = 0.2, and the second segment samples at 0.2 and
                // 0.6.
                currentTail = currentDistance - final;
                //一条线段走完以后
                if (indes.Length > 1 && i == indes.Length - 2)
                {
                    // The path's last point is always added once the final segment is done, so the
                    // line ends exactly at the source end.
                    vertices.Add(position2);
                }
            }
            
            // Each normal is the normalized vector from the next point to the previous one, so it
            // points back along the line. End points use themselves as the missing neighbour. A
            // single point gets a zero normal.
            Vector3[] normals = new Vector3[vertices.Count];
			
			for (int i=0;i<vertices.Count;i++)
			{
				Vector3 last = vertices[Mathf.Clamp(i-1, 0, vertices.Count-1)];
				Vector3 next = vertices[Mathf.Clamp(i+1, 0, vertices.Count-1)];
				normals[i]=Vector3.Normalize(last-next);
			}

            // The indices are simply 0..n−1 in order, so the strip visits the samples in path
            // order.
            int[] indices = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                indices[i] = i;
            }

            data.Clear();
            // Using 32-bit indices allows more than 65535 samples.
            data.indexFormat = IndexFormat.UInt32;
            data.SetVertices(vertices);
            data.SetNormals(normals);

            data.SetIndices(indices, MeshTopology.LineStrip, 0);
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
