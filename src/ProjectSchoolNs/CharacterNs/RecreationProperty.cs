/*
 * Builds a student's urge for recreation. It starts low and rises every update at a rate scaled by
 * the speed factor and the character's work-stress stage. Once above the satisfaction threshold it
 * applies the config's satisfaction modifier, with the value as strength.
 */
using Zennerix.OrganizationSystem;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 娱乐倾向
    /// </summary>
    [Serializable]
    public class RecreationProperty : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// Holds the multiplier read from WorkStress on the latest update, or 1 when the character
        /// has no WorkStress trait.
        /// </summary>
        private float workStressStageFatorValue = 0;

        private class RecreationPropertyFactory : CommonPropertyFactory<RecreationProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.RecreationProperty;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Recreation"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // A random start between 0 and 0.1 keeps characters' values from starting in step.
            this.value = UnityEngine.Random.Range(0f, 0.1f);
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

        protected override void UpdateValue(float deltaTime)
        {
            // Unlike the drink needs, a null job also fails this cast, so any non-student, jobless
            // included, loses the trait.
            if (this.characterEntity.Job as Student == null)
            {
                this.isDestroy = true;
                return;
            }

            if (this.characterEntity.TryGetCharacterCustomProperty(CharacterCustomPropertyType.WorkStress, out WorkStress WS))
            {
                this.workStressStageFatorValue = WS.workStressStageFator;
            }
            else
            {
                this.workStressStageFatorValue = 1f;
            }

            // Example: rate 0.01, dt 2, speedFactor 1 and stage factor 1.5 add 0.03 before
            // clamping.
            this.value += this.FinalValueRate * deltaTime * this.speedFactor.Value * this.workStressStageFatorValue;
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }
    }
}
