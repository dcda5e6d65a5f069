/*
 * Models study dizziness as a value that decays toward the bottom of its config range each update.
 * While it is above the satisfaction threshold, the config's satisfaction modifier is applied,
 * scaled by the value; shutdown removes that modifier.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public class StudyDizzy : CommonCharacterConfigProperty_Float
    {
        /// <summary>
        /// Public copy of the CharacterBrightnessNeeded value, or 1 when the character lacks that
        /// trait; refreshed each update.
        /// </summary>
        public float multipRate;

        private class StudyDizzyFactory : CommonPropertyFactory<StudyDizzy>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.StudyDizzy;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["StudyDizzy"];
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
            else if (character != null)
            {
                this.multipRate = character.Value;
            }

            // The decay is 8% of FinalValueRate per second; for example, rate 0.5 over 2 s removes
            // 0.08.
            this.value -= deltaTime * FinalValueRate * 0.08f;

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
            // Clears any modifier still applied from the last UpdateSatisfaction pass when the
            // trait ends.
            this.characterEntity.RemoveSatisfactionModifyer(config.Satisfaction);
        }
    }
}
