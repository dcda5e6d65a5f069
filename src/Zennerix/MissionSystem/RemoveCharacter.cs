/*
 * Mission action that removes the character on the inputCharacter port from the game for the
 * configured leave reason. Graduating students with a recommended school trigger an extra notice
 * first. Nothing happens when the input is null.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.ClubNs;
using FrameworkNs;
namespace Zennerix.MissionSystem
{
    public class RemoveCharacter : MissionActionNode
    {
        public bool inputCharacter;
        public ProjectSchoolNs.StarCharacterSubModule.LeaveReason reason;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var ch = GetInputValue<CharacterEntity>("inputCharacter");
            if (ch != null)
            {
                // Only a Graduate reason for a student with club membership qualifies; the out
                // values of TryGetRecommendSchool are discarded because only its success decides
                // whether SchoolModule is notified.
                if (reason == ProjectSchoolNs.StarCharacterSubModule.LeaveReason.Graduate && ch.Job is Student student)
                {
                    var si = student.clubMember;
                    if (si != null)
                    {
                        if (si.TryGetRecommendSchool(out var club, out _))
                        {
                            Module<ProjectSchoolNs.SchoolNs.SchoolModule>.Instance.NotifyRecommendStudentGraduate(ch);
                        }
                    }
                }

                // The leave is reported to StarCharacterSubModule before RemoveCharacterInstance
                // is called.
                Module<CharacterModule>.Instance.StarCharacterSubModule.OnCharacterLeave(ch, reason);

                Module<CharacterModule>.Instance.RemoveCharacterInstance(ch);
            }
        }
    }
}
