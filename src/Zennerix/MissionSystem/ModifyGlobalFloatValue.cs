/*
 * Changes a global float variable held by GlobalVariableModule's SVC store with one of four
 * operations, reading the old value, combining it with Value and writing the result back as a
 * Float.
 */
using FrameworkNs;
using FrameworkNs.Serializtion.SVCNs;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class ModifyGlobalFloatValue : MissionActionNode
    {
        public ModifyType type;

        public string VariableName;
        public float Value;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // A connected "Value" input overwrites the serialized Value field before it is used.
            Value = GetInputValue<float>("Value", Value);
            var instance = Module<GlobalVariableModule>.Instance;
            // A missing variable reads as 0, so add 5 gives 5 and mul gives 0.
            var temp = instance.SVC.GetValue(VariableName, 0f);
            switch (type)
            {
                case ModifyType.set:
                    temp = Value;
                    break;
                case ModifyType.add:
                    temp += Value;
                    break;
                case ModifyType.sub:
                    temp -= Value;
                    break;
                case ModifyType.mul:
                    temp *= Value;
                    break;
                // Any other enum value leaves temp unchanged, but it is still written back, which
                // stores 0 for a variable that did not exist.
                default:
                    break;
            }

            instance.SVC.SetValue(VariableName, SVC.ValueType.Float, temp);
        }

        public enum ModifyType
        {
            set,
            add,
            sub,
            mul
        }
    }
}
