/*
 * Models study numbness with the same rules as dizziness. The value falls each update toward the
 * range minimum, and the config's satisfaction modifier applies with the value as strength while
 * above the threshold. It is removed on shutdown.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class StudyNumbness : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// Set each update to the CharacterBrightnessNeeded value, falling back to 1 when that
        /// trait is absent.
        /// </summary>
        public float multipRate;
        private class StudyNumbnessFactory : CommonPropertyFactory<StudyNumbness>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.StudyNumbness;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["StudyNumbness"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 0;
        }

        protected override void UpdateValue(float deltaTime)
        {
            CharacterBrightnessNeeded character = this.characterEntity.GetCharacterCustomProperty<CharacterBrightnessNeeded>(CharacterCustomPropertyType.CharacterBrightnessNeeded, false);
            if (character == null)
            {
                this.multipRate = 1;
            }
            else if(character != null)
            {
                this.multipRate = character.Value;
            }

            // Decays at 8% of the base rate: with FinalValueRate 1 and dt 0.5, the value drops by
            // 0.04 before clamping.
            this.value -= deltaTime * FinalValueRate * 0.08f;

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // The comparison is strict greater-than, so a value exactly at the threshold counts as
            // satisfied and drops the modifier.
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
            this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
        }
    }
}
