/*
 * Filters grid points through a list of PointDataCondition rules. A point is kept only when every
 * rule passes, so an empty rule list keeps all points. The same input port is first read as a
 * dictionary from cell to GridData. If that read gives nothing or an empty dictionary, the port is
 * read again as a plain list of cells. `outdata` holds a result of the same kind that was read,
 * and it is rebuilt each time the output port is read.
 */
using System.Collections.Generic;
using UnityEngine;
using XNode;


namespace Zennerix.Procedural
{
    [CreateNodeMenu("ProceduralInstance/ConditionProcesser")]
    [NodeWidth(300)]
    public class PI_ConditionProcesser : ProceduralInstanceNodeBase
    {
        [Input(backingValue = ShowBackingValue.Unconnected, connectionType = ConnectionType.Override)]
        public ProceduralLink GridPointLink;


        [Output(backingValue = ShowBackingValue.Never, connectionType = ConnectionType.Multiple, typeConstraint = TypeConstraint.Strict)]
        public ProceduralLink outputData;

        /// <summary>
        /// SerializeReference lets this array hold instances of different PointDataCondition
        /// subclasses, edited and saved with their own fields.
        /// </summary>
        [SerializeReference]
        public PointDataCondition[] Conditions;

        /// <summary>
        /// Holds either a filtered dictionary or a filtered list. Consumers must check which type
        /// they receive.
        /// </summary>
        public object outdata;

        /// <summary>
        /// 执行数据过程
        /// </summary>
        public override void ProcessData()
        {
            base.ProcessData();

            var gridData = GetInputValue<Dictionary<Vector3Int, ProceduralUtility.GridData>>("GridPointLink");
            var dict = new Dictionary<Vector3Int, ProceduralUtility.GridData>();

            // An empty dictionary falls through to the list branch, so in that case the output is
            // a list rather than a dictionary.
            if (gridData != null && gridData.Count > 0)
            {
                foreach (var item in gridData)
                {
                    // 存在一条未通过则剔除该点
                    bool valid = true;
                    // The rules are checked in order, and checking stops at the first failure, so
                    // later rules are not evaluated for that point.
                    foreach (var rule in Conditions)
                    {
                        if (!rule.Check(item.Key))
                        {
                            valid = false;
                            break;
                        }
                    }

                    if (valid)
                    {
                        dict[item.Key] = item.Value;
                    }
                }

                outdata = dict;
            }
            else
            {
                // If the list read also gives null, the output is an empty list, never null.
                var input = GetInputValue<List<Vector3Int>>("GridPointLink");
                List<Vector3Int> result = new();
                if (input != null)
                {
                    foreach (var item in input)
                    {
                        // 存在一条未通过则剔除该点
                        bool valid = true;
                        foreach (var rule in Conditions)
                        {
                            if (!rule.Check(item))
                            {
                                valid = false;
                                break;
                            }
                        }

                        if (valid)
                        {
                            result.Add(item);
                        }
                    }
                }

                outdata = result;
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
                return outdata;
            }

            return null;
        }

        public override void DrawPreview(Transform transform)
        {
        }
    }
}
