/*
 * Holds a study anxiety value tied to the exam schedule, kept at 0 while
 * ExaminationModule.TimeRemaing exceeds checkDay. Above the satisfaction threshold it applies the
 * config's satisfaction modifier, which shutdown removes.
 */
using FrameworkNs;
using ProjectSchoolNs.ExamNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class StudyAnxiousProperty : CommonCharacterConfigProperty_Float
    {
        private class StudyAnxiousPropertyFactory : CommonPropertyFactory<StudyAnxiousProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.StudyAnxious;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["StudyAnxious"];
            }
        }

        /// <summary>
        /// With checkDay 2, a TimeRemaing of 3 resets the value, while 2 or less leaves it
        /// untouched apart from the clamp.
        /// </summary>
        private int checkDay = 2;

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 0f;
        }
        protected override void UpdateValue(float deltaTime)
        {
            if (Module<ExaminationModule>.Instance.TimeRemaing > this.checkDay)
            {
                value = 0;
            }

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            if (this.value > this.SatisfactionThreshold)
            {
                this.characterEntity.SetSatisfactionMdify(this.config.Satisfaction, this.value);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(this.config.Satisfaction);
            }
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
            // Clears a modifier that UpdateSatisfaction may have left applied when the trait ends.
            this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
        }
    }
}
