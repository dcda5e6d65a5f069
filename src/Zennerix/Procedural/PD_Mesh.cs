/*
 * Outputs the result of ProceduralUtility.CopyMesh on the assigned `mesh` asset. A new result is
 * made every time the output port is read.
 */
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralData//Simple Mesh")]
    public class PD_Mesh : ProceduralNodeBase
    {
        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple)]
        public ProceduralLink outputData;

        public Mesh mesh;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            data = ProceduralUtility.CopyMesh(mesh);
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
