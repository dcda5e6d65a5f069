/*
 * Picks an output port by testing a float value against a list of ranges; the first match wins,
 * and defualtOut is taken when no range matches.
 */
using UnityEngine;
using XNode;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;

namespace CharacterBehaviour
{
    [NodeWidth(500)]
    public class BranchFromValueNode : AbstractCharacterBehaviourNode
    {
        public Empty inNode;

        [Input(connectionType = ConnectionType.Override, dynamicPortList = true, typeConstraint = TypeConstraint.Strict, backingValue = ShowBackingValue.Unconnected)]
        public Vector2[] valueStep;
        public string[] portName;
        public float value;

        [Output(connectionType = ConnectionType.Override, dynamicPortList = true)]
        public Empty[] outPut;
        public Empty defualtOut;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new BranchFromValueNodeBehaviour();
        }

        public class BranchFromValueNodeBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<BranchFromValueNode>
        {
            protected override void OnStart()
            {
                // The value comes from the connected value port, or else from the node's field.
                float value = this.GetInputValue<float>("value", Node.value);
                int i = 0;
                if (!CollectionUtility.IsNullOrEmpty(Node.valueStep))
                    foreach (Vector2 step in Node.valueStep)
                    {
                        // Each step is a half-open range, with x inclusive and y exclusive. With
                        // steps (0,10) and (10,20), value 10 matches step 1 and goes to "outPut
                        // 1", while 25 matches neither.
                        if (value >= step.x && value < step.y)
                        {
                            // The name follows xNode's dynamic port list naming of field name,
                            // space and index, so index i maps to the i-th outPut port.
                            OutPutNodeName = "outPut " + i;
                            End();
                            return;
                        }
                        i++;
                    }
                // Also taken when valueStep is null or empty.
                OutPutNodeName = "defualtOut";
                End();
                return;
            }
        }
    }
}
