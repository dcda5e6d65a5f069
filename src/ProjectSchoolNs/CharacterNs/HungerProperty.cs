/*
 * Hunger property read from the "Hunger" config, starting slightly below full at a random 0.70 to
 * 0.75. Each update lowers the value by elapsed time times the final rate and the service
 * coefficient, but only when the first service to find is present; it then clamps to the config
 * range. Below the satisfaction threshold it applies a satisfaction modifier and adds a hunger
 * animation weight.
 */
using ProjectSchoolNs.WorldNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// Hunger, where 1 means fully fed. It drains only when a main food service exists.
    /// </summary>
    [Serializable]
    public class HungerProperty : CommonCharacterConfigProperty_Float, ICustomCharacterAnimation
    {
        private class HungerPropertyFactory : CommonPropertyFactory<HungerProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.HungerProperty;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Hunger"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // The float overload of Random.Range includes both ends.
            this.value = UnityEngine.Random.Range(0.7f, 0.75f);
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // The comparison is strict, so a value equal to the threshold removes the modifier.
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
        /// Index 0 of servicesToFind is taken as the main food service, which requires that list to
        /// be non-empty.
        /// </summary>
        public FacilityService mainService => this.servicesToFind[0];
        protected override void UpdateValue(float deltaTime)
        {
            // Without a main service, hunger does not drain at all.
            if (this.mainService)
            {
                // For example, rate 0.01 per second, coefficient 1 and deltaTime 0.5 lower the
                // value by 0.005.
                this.value -= deltaTime * this.FinalValueRate * this.serviceCoefficient;
            }
            // Clamping runs even when nothing drained, pulling any out-of-range value back in.
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        public void CalcAnimation(List<CharacterAnimationStateWeight> weights)
        {
            if (this.value < this.SatisfactionThreshold)
            {
                // The weight is how far below the threshold the value sits, as a fraction:
                // threshold 0.4 and value 0.1 give 0.75, and the weight reaches 1 at value 0.
                CharacterAnimationStateConfigElementUtil.AddStateByValue(weights, CharacterAnimationState.Hunger, (this.SatisfactionThreshold - this.value) / this.SatisfactionThreshold);
            }
        }
    }
}
