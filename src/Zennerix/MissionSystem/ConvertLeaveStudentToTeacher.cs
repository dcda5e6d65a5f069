/*
 * A mission node that turns a departed student, read from the mission's StudentData property, into
 * a teacher, grading the conversion by exam score.
 */
using FrameworkNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs;
using ProjectSchoolNs.CharacterNs;
using static ProjectSchoolNs.StarCharacterSubModule;
using ProjectSchoolNs.UINs;
using UnityEngine.UIElements;

namespace Zennerix.MissionSystem
{
    public class ConvertLeaveStudentToTeacher : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var data = CurrentMission._porperty.GetPorpertyValue<LeaveCharacterData>("StudentData");
            // With no student data, nothing happens.
            if (data!=null)
            {
                // Scores above 90 pass 1, scores above 59 pass 0, and anything lower passes -1;
                // for example, 91 gives 1, 90 gives 0 and 59 gives -1.
                if (data.ExamScore>90)
                {
                    FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.ConvertLeaveStudentToTeacher(data,1);
                    
                }
                else if (data.ExamScore>59)
                {
                    FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.ConvertLeaveStudentToTeacher(data,0);
                }
                else
                {
                    FrameworkNs.Module<CharacterModule>.Instance.StarCharacterSubModule.ConvertLeaveStudentToTeacher(data,-1);
                }
               
                
            }
        }
    }
}
