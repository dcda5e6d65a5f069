/*
 * Picks a random fire near the character and saves it to memory for later nodes. The fire module
 * returns the fires within a horizontal range and height of the character's position. When that
 * list has entries, one is chosen uniformly, isFind is set, and OnEnd turns the flag into the
 * outFind or outNotFind output.
 */
using CharacterBehaviour;
using FrameworkNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.DisasterNs.FireNs;
using UnityEngine;
using XNode;

namespace CharacterBehaviour
{
    [Node.NodeWidth(300)]
    public class FindFire : AbstractCharacterBehaviourNode
    {
        public Empty inNode;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outFind;
        [Output(connectionType = ConnectionType.Override)]
        public Empty outNotFind;

        public string SaveMemoryKey = "fire";
        /// <summary>
        /// Range and height limits passed straight to the fire module's search; the defaults are
        /// 100 and 1.
        /// </summary>
        public float findRange = 100;
        public float findHeight = 1;

        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new FindFireBehaviour();
        }

        public class FindFireBehaviour : GenericCharacterBehaviourFlowNodeBehaviour<FindFire>
        {
            bool isFind;

            protected override string OnGetState()
            {
                return ("正在寻找脏脏地面");
            }

            protected override void OnStart()
            {
                isFind = false;
                var list = Module<DisasterModule>.Instance.FireModule.FindFire(CharacterEntity.Position, Node.findRange, Node.findHeight);
                // A null list and an empty list are handled the same way: nothing is stored, and
                // the flag stays false.
                if (list != null && list.Count > 0)
                {
                    // The int overload excludes the maximum, so with three fires the index is 0, 1
                    // or 2.
                    var index = UnityEngine.Random.Range(0, list.Count);
                    SetMemoryValue(Node.SaveMemoryKey, list[index]);
                    isFind = true;
                }
                End();
            }


            protected override void OnEnd()
            {
                if (isFind)
                {
                    OutPutNodeName = "outFind";
                }
                else
                {
                    OutPutNodeName = "outNotFind";
                }
            }
        }
    }
}
