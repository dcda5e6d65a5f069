/*
 * Offsets, rotates and scales every instance record and bounds entry coming from the input. The
 * transformed results are appended to this node's own `data` lists, which are rebuilt each time
 * the output port is read.
 */
using UnityEngine;
using XNode;

namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralInstance/Transform")]
    [NodeWidth(300)]
    public class PITransform : ProceduralInstanceNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override, typeConstraint = TypeConstraint.Strict)]
        public ProceduralLink inputData;

        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        public ProceduralLink outputData;

        public Vector3 TransformPosition;
        public Vector3 TransformRotation;
        public float TransformScale = 1f;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            var input = GetInputValue<InstanceData>("inputData");
            foreach (var singleinstancedata in input.InstanceObjects)
            {
                var singledata = singleinstancedata;
                // The uniform scale is stored in PosCfg.w. It is computed from the incoming w
                // before the position is added. Example: with w = 0.5 and TransformScale = 2, the
                // new w is 1.
                var scale = TransformScale * singledata.PosCfg.w;
                singledata.PosCfg += new Vector4(TransformPosition.x, TransformPosition.y, TransformPosition.z, 0);
                singledata.PosCfg.w = scale;
                // The instance's own Euler rotation is applied first and then TransformRotation,
                // and the result is stored back as Euler angles in degrees.
                singledata.rotCfg = (Quaternion.Euler(new(singledata.rotCfg.x,singledata.rotCfg.y,singledata.rotCfg.z))
                                     * Quaternion.Euler(TransformRotation)).eulerAngles;
                data.InstanceObjects.Add(singledata);
            }

            // Each box has only its min shifted by TransformPosition and only its max multiplied
            // by TransformScale.
            foreach (var box in input.bounds)
            {
                var temp = box;
                temp.min += new Vector3(TransformPosition.x, TransformPosition.y, TransformPosition.z);
                temp.max *= TransformScale;
                data.bounds.Add(temp);
            }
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
