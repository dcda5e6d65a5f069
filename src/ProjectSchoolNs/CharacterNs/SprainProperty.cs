/*
 * Represents a sprain whose value starts at 0.1 and is only clamped by its own update; the trait
 * removes itself once the value reaches 0 or less. Above the satisfaction threshold it applies the
 * config's satisfaction modifier and adds a disabled animation state, using a different state at
 * the range maximum.
 */
namespace ProjectSchoolNs.CharacterNs
{
    using FrameworkNs;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public class SprainProperty : CommonCharacterConfigProperty_Float, ICustomCharacterAnimation
    {
        private class SprainPropertyFactory : CommonPropertyFactory<SprainProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Sprain;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Sprain"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // Starting above 0 keeps the isDestroy check from firing on the first update.
            this.value = 0.1f;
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
            // Any change to the value comes from outside UpdateValue; this method only detects a
            // cleared sprain and clamps.
            if (this.value <= 0)
            {
                this.isDestroy = true;
                return;//no need to update value.
            }

            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        public void CalcAnimation(List<CharacterAnimationStateWeight> characterStateAnimationWeights)
        {
            // At the range maximum disabled2 plays; otherwise above the threshold disabled1 plays.
            if (this.value >= this.config.propertyRange.y)
            {
                // Weight 1 is passed for either state, so only which state is added varies, not
                // its strength.
                CharacterAnimationStateConfigElementUtil.AddStateByValue(characterStateAnimationWeights, CharacterAnimationState.disabled2, 1);
            }
            else if (this.value > this.SatisfactionThreshold)
            {
                CharacterAnimationStateConfigElementUtil.AddStateByValue(characterStateAnimationWeights, CharacterAnimationState.disabled1, 1);
            }
        }
    }
}
