/*
 * Drops characters out of the school. The inputCharacter port may carry one CharacterEntity or a
 * collection of them, and each one is dropped through the student or staff sub-module according to
 * its job.
 */
using FrameworkNs;
using ProjectSchoolNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class CharacterDropNode : MissionActionNode
    {
        public bool inputCharacter;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Any other value, null included, does nothing.
            var value = GetInputValue($"{nameof(inputCharacter)}", default(object));

            if (value is CharacterEntity cha)
            {
                Drop(cha);
            }
            else if (value is IEnumerable<CharacterEntity> ieu)
            {
                foreach (var item in ieu)
                {
                    Drop(item);
                }
            }
        }

        /// <summary>
        /// Null entries are skipped, and a job that is neither Student nor Staff only logs a
        /// warning.
        /// </summary>
        private void Drop(CharacterEntity character)
        {
            if (character != null)
            {
                if (character.Job is Student)
                {
                    Module<CharacterModule>.Instance.StudentSubModule.DropOutStudent(character);
                }
                else if (character.Job is Staff)
                {
                    Module<CharacterModule>.Instance.StaffSubModule.DropOutStaff(character);
                }
                else
                {
                    Debug.LogWarning("【任务图节点：CharacterDropNode】：传入的角色不是学生或老师");
                }
            }
        }
    }
}
