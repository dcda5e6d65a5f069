/*
 * Merges a dynamic list of input meshes into one reusable output mesh. The output is rebuilt each
 * time the output port is read. Each entry of `inputData` creates a port named "inputData i" that
 * supplies a mesh. The entry's int value is used as that mesh's sub-mesh index.
 */
using FrameworkNs;
using ProjectSchoolNs.DynamicAssetNs;
using UnityEngine;
using UnityEngine.UIElements;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Merge")]
    public class PD_MergeNode : ProceduralNodeBase
    {
        /// <summary>
        /// The list holds one int per port. Its Count decides how many ports are read, and each
        /// value is the subMeshIndex taken from the matching mesh.
        /// </summary>
        [Input(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Override, dynamicPortList = true)]
        public System.Collections.Generic.List<int> inputData;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;
        public bool setSubMeshIndex;
        public bool useMatrices;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            Mesh[] data1 = new Mesh[inputData.Count];
            for (int i = 0; i < inputData.Count; i++)
            {
                data1[i] = GetInputValue<Mesh>("inputData " + i);
            }

            // The output mesh is created and registered only once and is cleared before each
            // merge. Downstream holders of `data` therefore see the same object with new content.
            if (data == null)
            {
                data = new Mesh();
                if (Singleton<DynamicAssetManager>.HasInstance)
                {
                    Singleton<DynamicAssetManager>.Instance.GlobalDynamicAssetProvider.Register(data);
                }
            }

            data.Clear();
            var combineInstances = new CombineInstance[data1.Length];

            for (int i = 0; i < data1.Length; i++)
            {
                combineInstances[i].mesh = data1[i];
                // Every instance gets an identity transform, so enabling `useMatrices` does not
                // move any geometry.
                combineInstances[i].transform = Matrix4x4.TRS(Vector3.zero, Quaternion.identity, Vector3.one);
                combineInstances[i].subMeshIndex = inputData[i];
            }

            // When `setSubMeshIndex` is false, all inputs are merged into a single sub-mesh. When
            // it is true, each input stays as its own sub-mesh, in port order.
            data.CombineMeshes(combineInstances, !setSubMeshIndex, useMatrices);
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
