/*
 * Counts staff added through the teacher sub-module under three settings checked in priority
 * order: only great characters, any added character, or one teacher category type.
 */
using System;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using Zennerix.CharacterSystem;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.CourseNs;
using UnityEngine.Serialization;
using FormerlySerializedAs = UnityEngine.Serialization.FormerlySerializedAsAttribute;
using UnityEngine;

namespace ProjectSchoolNs.StatisticsNs
{
    [System.Serializable]
    public class RecruitTeacherStatisticCalculator : StatisticCalculator
    {
        [SerializeField]
        private bool isGreat;
        [SerializeField]
        private bool anyCategoryType;
        [SerializeField]
        private CategoryType categoryType;

        protected override void OnSetup()
        {
            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffAdded += OnRecruitTeachers;
        }

        protected override void OnShutdown()
        {
            Module<CharacterModule>.Instance.TeacherSubModule.OnStaffAdded -= OnRecruitTeachers;
        }

        private void OnRecruitTeachers(CharacterEntity characterEntity)
        {
            if (characterEntity == null) return;
            // isGreat overrides the category settings, so a character that is not great adds
            // nothing even when anyCategoryType is set.
            if (isGreat)
            {
                if (characterEntity.CharacterInfo.isGreat)
                {
                    AddOne();
                }
            }
            else
            {
                // anyCategoryType counts without checking that the job is a Teacher.
                if (anyCategoryType)
                {
                    AddOne();
                }
                else if (characterEntity.Job is Teacher teacher)
                {
                    if(teacher.CategoryType != categoryType) return;
                    AddOne();
                }
            }
        }
    }
}
