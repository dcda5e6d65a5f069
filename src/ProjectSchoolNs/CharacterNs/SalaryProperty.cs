/*
 * Runs a staff member's pay grievance. Each day start recomputes the expected salary. Each update
 * grows a pressure value while the expectation exceeds 1.2 times current pay, and in the day-hour
 * window a full value triggers a salary petition. Presidents, the assistant and non-staff drop the
 * trait at day start.
 */
using FrameworkNs;
using Helpers2;
using Zennerix.OrganizationSystem;
using ProjectSchoolNs.ExamNs;
using ProjectSchoolNs.TimeNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class SalaryProperty : CommonCharacterConfigProperty_Float
    {
        public bool needAddSalary;
        public int petitionNum;

        private class SalaryPropertyFactory : CommonPropertyFactory<SalaryProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Salary;
            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Salary"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 0f;
            this.petitionNum = 1;
            this.needAddSalary = false;
        }

        protected override void OnDayStart()
        {
            base.OnDayStart();

            Staff staff = Owner.Job as Staff;
            if (staff == null)
            {
                this.isDestroy = true;
                return;
            }

            if(Owner.Job is President || Owner == Module<AssistantModule>.Instance.Assistant)
            {
                this.isDestroy = true;
                return;
            }

            // The raw salary is scaled by the preset's salary factor, the loop-speed reward factor
            // and the teacher salary multiplier, then truncated to int.
            staff.RawexpectSalary = (int)(staff.CalculateRawSalary() * (float)Module<GameModeModule>.Instance.GameStartParameter.Preset.salaryFactor * Module<GameLoopSpeedModule>.Instance.RewardFactor * Module<GameLoopSpeedModule>.Instance.Config.TeacherSalaryMul.GetConfig());
        }

        protected override void UpdateValue(float deltaTime)
        {
            Staff staff = Owner.Job as Staff;
            if (staff == null)
            {
                return;
            }

            // This is recomputed each update, so it turns false once the expectation is at most
            // 1.2 times the salary; the value then stops rising but does not fall.
            this.needAddSalary = staff.expectSalary > staff.Salary * 1.2;
            
            if (this.needAddSalary)
            {
                // Maps the expected-to-paid ratio from 1.2..2 onto 0..1. For example, 160 expected
                // on 100 paid gives 0.5, so Lerp yields 2x growth. Ratios above 2 cap at 3x. A
                // zero salary forces the ratio to 1, giving -0.25, which Lerp clamps to 1x.
                float startPercentage = (((float)staff.Salary == 0 ? 1f : (float)staff.expectSalary / staff.Salary) - 1.2f) / (2f - 1.2f);
                this.value += FinalValueRate * Mathf.Lerp(1, 3, startPercentage) * deltaTime;
            }

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);

            // Petitions are checked only when DayHours is within 8 to 15 per IsWithinIncluded, and
            // then on every such update while the value is at least 1.
            if (!Module<TimeModule>.Instance.DayHours.IsWithinIncluded(8, 15))
            {
                return;
            }

            if (this.value >= 1)
            {
                Module<CharacterModule>.Instance.StarCharacterSubModule.SalaryPation(Owner);
            }
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {

        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
        }
    }
}
