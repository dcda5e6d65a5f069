/*
 * Counts students added through the student sub-module, either all of them or only those whose
 * target major has the configured difficulty.
 */
using FrameworkNs;
using ProjectSchoolNs.CharacterNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class RecruitStudentStatisticCalculator : StatisticCalculator
    {
        /// <summary>
        /// When true, majorLevel is ignored and every added student counts, even when the entity
        /// passed is null.
        /// </summary>
        [SerializeField]
        private bool anyMajorLevel = true;
        [SerializeField]
        private int majorLevel;

        protected override void OnSetup()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentAdded += OnStudentAdded;
        }

        protected override void OnShutdown()
        {
            Module<CharacterModule>.Instance.StudentSubModule.OnStudentAdded -= OnStudentAdded;
        }

        private void OnStudentAdded(Zennerix.CharacterSystem.CharacterEntity characterEntity)
        {
            if (anyMajorLevel)
            {
                AddOne();
                return;
            }

            if (characterEntity == null) return;
            // A character whose job is not a Student is skipped before the major difficulty is
            // read.
            if (!(characterEntity.Job is Student student)) return;

            // e.g. majorLevel 2 counts a student whose TargetMajor.difficulty is 2 and ignores all
            // others.
            if (student.TargetMajor.difficulty == majorLevel)
            {
                AddOne();
            }
        }
    }
}
