/*
 * Obsolete node whose value is always 0 on any port, both from the node itself and from its
 * runtime behaviour; the value field is not read.
 */
using BehaviourNs;
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.OrganizationalNs;
using UnityEngine;
using UnityEngine.AI;
using XNode;

namespace MathfGraph
{
    [System.Obsolete]
    public class GetClubExercise : ExecutableNode
    {
        public float value;
        protected override object OnGetValue(NodePort port)
        {
            return GetValueFromOperator(this, this);
        }

        protected override INodeBehaviour OnCreateBehaviour(IGraphBehaviour graphBehaviour)
        {
            return new GetClubExerciseBehaviour();
        }

        /// <summary>
        /// Ignores both arguments and returns a boxed int 0.
        /// </summary>
        static object GetValueFromOperator(INodeOperator nodeOperator, GetClubExercise node)
        {
            return 0;
        }

        public class GetClubExerciseBehaviour : GenericExecutableNodeBehaviour<GetClubExercise>
        {
            protected override object OnGetValue(NodePort nodePort)
            {
                return GetClubExercise.GetValueFromOperator(this, Node);
            }
        }
    }
}
