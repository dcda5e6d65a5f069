/*
 * Compares two characters' NaturePro vectors and returns one of the values
 * CydaLin.Kit.GetSectorIntersection produces for them. Both characters come in through the
 * inputCharacter1 and inputCharacter2 ports, and the bool fields of those names are never read as
 * values.
 */
using BehaviourNs;
using Zennerix.CharacterSystem;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    public class NatureBattle : ExecutableNode
    {
        public float outValue;

        public bool inputCharacter1;
        public bool inputCharacter2;
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new NatureBattleBehaviour();
        }

        private static object GetValueFromOperator(INodeOperator nodeOperator, NatureBattle node)
        {
            CharacterEntity character1 = nodeOperator.GetInputValue<CharacterEntity>("inputCharacter1");
            CharacterEntity character2 = nodeOperator.GetInputValue<CharacterEntity>("inputCharacter2");
            // Either character missing gives -1f instead of a computed value, so consumers see -1
            // for unconnected inputs.
            if (character1 == null || character2 == null)
                return -1f;
            Vector2 naturePro1 = character1.CharacterInfo.NaturePro;
            Vector2 naturePro2 = character2.CharacterInfo.NaturePro;
            CydaLin.Kit.GetSectorIntersection(naturePro1.x,
                naturePro1.y, naturePro2.x, naturePro2.y, out var x, out var y, out var x2, out var y2);
            // Of the four outputs only y is returned; x, x2 and y2 are discarded.
            return y;   
        }
        public class NatureBattleBehaviour : GenericExecutableNodeBehaviour<NatureBattle>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetValueFromOperator(this, Node);
            }
        }
    }
}
