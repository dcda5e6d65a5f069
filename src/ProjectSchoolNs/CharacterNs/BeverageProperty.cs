/*
 * Tracks a student's beverage need as a float that drains over time. While it is below the
 * satisfaction threshold, the character carries the satisfaction modifier from the "Beverage"
 * config block, with the current value as its strength.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class BeverageProperty : CommonCharacterConfigProperty_Float
    {
        private class BeveragePropertyFactory : CommonPropertyFactory<BeverageProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Beverage;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Beverage"];
            }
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

        protected override void UpdateValue(float deltaTime)
        {
            // Only a non-null job that is not a Student removes the trait; a character with no job
            // keeps draining.
            if (this.characterEntity.CharacterInfo.Job != null && (this.characterEntity.CharacterInfo.Job as Student) == null)
            {
                this.isDestroy = true;
                return;
            }
            // The drain is linear: with FinalValueRate 0.02, 5 s lowers the value by 0.1 before
            // the clamp to the config range.
            this.value -= deltaTime * FinalValueRate;
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }
    }
}
