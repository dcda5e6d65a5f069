/*
 * Routes a value by a character's job: it finds a character, then returns whatever is connected to
 * the input port named after that character's CharacterJobType. The node evaluates with itself as
 * the operator and its runtime behaviour with itself, both through one static helper that needs no
 * node fields, since every input is read without a fallback.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using XNode;

namespace MathfGraph
{
    public class MissionJobBranch : ExecutableNode
    {
        public bool inputCharacter;

        /// <summary>
        /// Override connections let each job port hold a single link, so a new connection replaces
        /// the old one.
        /// </summary>
        [Input(connectionType = ConnectionType.Override)]
        public bool student;

        [Input(connectionType = ConnectionType.Override)]
        public bool teacher;

        [Input(connectionType = ConnectionType.Override)]
        public bool parent;

        [Input(connectionType = ConnectionType.Override)]
        public bool president;

        [Input(connectionType = ConnectionType.Override)]
        public bool npc;

        [Input(connectionType = ConnectionType.Override)]
        public bool cat;

        /// <summary>
        /// Carries the routed value; the bool field itself is never read.
        /// </summary>
        [Output(connectionType = ConnectionType.Override)]
        public bool output;
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this);
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator)
        {
            // An explicitly connected character takes priority; otherwise CharacterBehaviorUtility
            // resolves one from the operator.
            CharacterEntity character = nodeOperator.GetInputValue<CharacterEntity>("inputCharacter");
            if (character == null)
                character = CharacterBehaviorUtility.GetCharacterEntity(nodeOperator);
            if (character == null)
                return null;
            // Job types without a case here end at the null below, as a missing character does
            // above.
            switch (character.Job.JobType)
            {
                case CharacterJobType.student:
                    return nodeOperator.GetInputValue<object>("student");
                case CharacterJobType.teacher:
                    return nodeOperator.GetInputValue<object>("teacher");
                case CharacterJobType.parent:
                    return nodeOperator.GetInputValue<object>("parent");
                case CharacterJobType.president:
                    return nodeOperator.GetInputValue<object>("president");
                case CharacterJobType.npc:
                    return nodeOperator.GetInputValue<object>("npc");
                case CharacterJobType.cat:
                    return nodeOperator.GetInputValue<object>("cat");
            }

            return null;
        }


        private MissionJobBranchBehaviour behaviour;

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new MissionJobBranchBehaviour();
        }

        public class MissionJobBranchBehaviour : GenericExecutableNodeBehaviour<MissionJobBranch>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return MissionJobBranch.GetValueFromOperator(this);
            }
        }
    }
}
