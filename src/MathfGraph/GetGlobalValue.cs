/*
 * Reads a named global variable from GlobalVariableModule's SVC store, passing ValueType and
 * DefaultValue along; InitValue resets DefaultValue to the default for the current ValueType, and
 * the node yields null while the module has no instance.
 */
using FrameworkNs;
using ProjectSchoolNs;
using FrameworkNs.Serializtion.SVCNs;
using XNode;

namespace MathfGraph
{


    [Node.NodeWidth(300)]
    public class GetGlobalValue : MissionMathNodeBase
    {
        public string VariableName;

        public SVC.ValueType ValueType;

        /// <summary>
        /// 默认值
        /// </summary>
        public object DefaultValue;

        public float value;
        public void InitValue()
        {
            DefaultValue = SVCEx.GetDefaultObjectValue(ValueType);
        }
        protected override object OnGetValue(NodePort port)
        {
            if (Module<GlobalVariableModule>.Instance == null) return null;
            return Module<GlobalVariableModule>.Instance.SVC.GetValue(VariableName, ValueType, DefaultValue);
        }
    }
}
