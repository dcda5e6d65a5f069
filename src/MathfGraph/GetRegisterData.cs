/*
 * Reports the IsAttendance flag of the behaviour's CharacterEntity; the behaviour reads it fresh
 * on every request and returns it regardless of which port asked.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CharacterNs.BehaviourNs;
using ProjectSchoolNs.CourseNs;
using ProjectSchoolNs.TimeNs;
using XNode;

namespace MathfGraph
{
    public class GetRegisterData : AbstractCharacterBehaviourNode
    {
        public bool IsRegister;
        protected override ICharacterBehaviorNodeBehaviour OnCreateBehaviour(ICharacterBehaviourGraphBehaviour characterBehaviourGraphBehaviour)
        {
            return new GetRegisterDataBehaviour();
        }

        sealed class GetRegisterDataBehaviour : GeneraicCharacterBehaviourNodeBehaviour<GetRegisterData>
        {
            bool isRegister;
            protected override object OnGetValue(NodePort nodePort)
            {
                return CharacterEntity.IsAttendance;
            }
        }
    }
}
