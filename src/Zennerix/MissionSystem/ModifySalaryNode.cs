/*
 * Regenerates the initial salary of a character taken from the "CharacterEntity" input, but only
 * when that character's job is a Teacher.
 */
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;

namespace Zennerix.MissionSystem
{
    public class ModifySalaryNode : MissionActionNode
    {
        public CharacterEntity CharacterEntity;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // The input value replaces the serialized field every time. A null or non-teacher
            // character is ignored.
            CharacterEntity = GetInputValue<CharacterEntity>("CharacterEntity");
            if (CharacterEntity != null)
            {
                if (CharacterEntity.Job is Teacher job)
                {
                    job.GenInitialSalary(1, true);
                }
            }
        }
    }
}
