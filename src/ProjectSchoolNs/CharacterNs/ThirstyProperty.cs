/*
 * Models thirst as a value that starts near full and drains each update through the character's
 * main facility service. The drain is scaled by that service's coefficient and, for teachers, its
 * attenuation factor. Below the satisfaction threshold it applies the thirst satisfaction modifier
 * and an animation weight. Above it, the amount lost this update is passed to the intestinal
 * trait.
 */
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class ThirstyProperty : CommonCharacterConfigProperty_Float, ICustomCharacterAnimation
    {
        private class ThirstyPropertyFactory : CommonPropertyFactory<ThirstyProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.ThirstyProperty;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Thirsty"];
            }
        }

        private IntestinalProperty intestinalProperty;

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = UnityEngine.Random.Range(0.7f, 0.75f);
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            if (this.value < this.SatisfactionThreshold)
            {
                this.characterEntity.SetSatisfactionMdify(this.config.Satisfaction, this.value);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(this.config.Satisfaction);
            }
        }

        /// <summary>
        /// The first entry of servicesToFind drives the drain; with no such service, the value does
        /// not fall.
        /// </summary>
        public FacilityService mainService => this.servicesToFind[0];
        protected override void UpdateValue(float deltaTime)
        {
            float prevValue = this.value;
            float thirstySpeed = 0;
            if (this.mainService)
            {
                thirstySpeed = deltaTime * this.FinalValueRate * this.serviceCoefficient;
            }

            // Teachers multiply the drain by TeacherAttenuationCoefficient, so 0.5 would halve it.
            if (this.mainService && this.characterEntity.Job.JobType == CharacterJobType.teacher)
            {
                thirstySpeed *= this.mainService.TeacherAttenuationCoefficient;
            }
            this.value -= thirstySpeed;

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);

            // Re-fetched each update, so a trait added or removed since the last update is picked
            // up.
            this.intestinalProperty = this.characterEntity.GetCharacterCustomProperty<IntestinalProperty>(CharacterCustomPropertyType.IntestinalProperty, false);

            if (this.intestinalProperty != null && this.value > SatisfactionThreshold)
            {
                // Measured after clamping, so only the drop that actually happened counts; the Max
                // keeps the amount from going negative.
                float thirstUsed = Mathf.Max(prevValue - this.value, 0);
                this.intestinalProperty.AddShit(deltaTime, thirstUsed);
            }
        }

        protected override void UpdateBehaviour(float deltaTime)
        {
            base.UpdateBehaviour(deltaTime);
        }

        public void CalcAnimation(List<CharacterAnimationStateWeight> weights)
        {
            if (this.value < this.SatisfactionThreshold)
            {
                // The weight grows as thirst deepens: with threshold 0.3, a value of 0.15 gives
                // 0.5 and a value of 0 gives 1.
                CharacterAnimationStateConfigElementUtil.AddStateByValue(weights, CharacterAnimationState.Thirsty, (this.SatisfactionThreshold - this.value) / this.SatisfactionThreshold);
            }
        }
    }
}
