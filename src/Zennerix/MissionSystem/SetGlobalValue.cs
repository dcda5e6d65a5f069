/*
 * Sets a named global variable in GlobalVariableModule's SVC store, using the node's declared
 * value type and value.
 */
using FrameworkNs;
using FrameworkNs.Serializtion.SVCNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using Sirenix.Serialization;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class SetGlobalValue : MissionActionNode
    {
        public string VariableName;
        public SVC.ValueType ValueType;
        public object Value;
        /// <summary>
        /// Resets Value to the default for ValueType, so that the stored object matches the type
        /// after ValueType changes.
        /// </summary>
        public void InitValue()
        {
            Value = SVCEx.GetDefaultObjectValue(ValueType);
        }
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            FrameworkNs.Module<GlobalVariableModule>.Instance.SVC.SetValue(VariableName, ValueType, Value);
        }
    }
}
