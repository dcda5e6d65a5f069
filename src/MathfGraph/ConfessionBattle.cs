/*
 * Scores how two characters stand toward each other, using their relationship records in both
 * directions. The node and its behaviour share one static calculation. It returns -1 when either
 * character input is missing; otherwise it returns a weighted sum of relation and favor read from
 * RelationshipModule's CharacterLinker.
 */
using ProjectSchoolNs.RelationshipNs;
using ProjectSchoolNs.CharacterNs;
using FrameworkNs;
using BehaviourNs;

namespace MathfGraph
{
    [System.Obsolete]
    public class ConfessionBattle : ExecutableNode
    {
        public float outValue;

        [Input]
        public bool inputCharacter1;

        [Input]
        public bool inputCharacter2;

        protected override object OnGetValue(XNode.NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override BehaviourNs.INodeBehaviour OnCreateBehaviour(BehaviourNs.IGraphBehaviour graphBehaviour)
        {
            return new ConfessionBattleBehaviour();
        }
        
        private static object GetValueFromOperator(INodeOperator nodeOperator, ConfessionBattle node)
        {
            var character1 = nodeOperator.GetInputValue<Character>(nameof(inputCharacter1));
            var character2 = nodeOperator.GetInputValue<Character>(nameof(inputCharacter2));
            if (character1 == null || character2 == null)
            {
                return -1f;
            }

            var character1Relation = 0f;
            var character1Favor = 0f;

            var character2Relation = 0f;
            var character2Favor = 0f;
            
            // Each direction is looked up separately by its (from, to) id pair. A missing record
            // leaves that side's relation and favor at 0.
            if (Module<RelationshipModule>.Instance.CharacterLinker.TryGetValue((character1.Id, character2.Id), out var relationship1))
            {
                character1Relation = relationship1.relation;
                character1Favor = relationship1.favor;
            }
            if (Module<RelationshipModule>.Instance.CharacterLinker.TryGetValue((character2.Id, character1.Id), out var relationship2))
            {
                character2Relation = relationship2.relation;
                character2Favor = relationship2.favor;
            }

            const float staticModulus = 0.3f;
            const float dynamaticModulus = 1 - staticModulus;

            // Example: relations 10 and 20 give (30/30)*0.3 = 0.3, and favors 15 and 5 give ((5 +
            // -5)/10)*0.7 = 0, for a total of 0.3. With no records at all, the result is 0 +
            // (-20/10)*0.7 = -1.4.
            var staticComponent = ((character1Relation + character2Relation) / 30f) * staticModulus;
            var dynamaticComponent = ((character1Favor - 10f + (character2Favor - 10f)) / 10f) * dynamaticModulus;

            return staticComponent + dynamaticComponent;
        }

        public class ConfessionBattleBehaviour : GenericExecutableNodeBehaviour<ConfessionBattle>
        {
            protected override object OnGetValue(XNode.NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
