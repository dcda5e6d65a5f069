/*
 * Influenza property set from the "Influenza" config. It starts at the top of the configured range
 * and decreases by the final rate on each update. Once it reaches zero or below, the property
 * marks itself destroyed instead of clamping. While the value is above the satisfaction threshold,
 * a satisfaction modifier stays on the character, and shutdown removes it.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 流感：受凉时加上，从配置范围的最大值开始按速率恢复，降到 0 时移除；
    /// 高于阈值时降低满意度，配置的行为（求医）按值排上日程
    /// </summary>
    [Serializable]
    public class InfluenzaProperty : CommonCharacterConfigProperty_Float
    {
        private class InfluenzaPropertyFactory : CommonPropertyFactory<InfluenzaProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Influenza;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Influenza"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // Starts at propertyRange.y, the upper bound of the configured range.
            this.value = config.propertyRange.y;
        }

        protected override void UpdateValue(float deltaTime)
        {
            // For example, with a range of 0 to 1 and a rate of 0.1 per second, the value falls
            // from 1 to zero after about 10 seconds.
            this.value -= deltaTime * FinalValueRate;
            if (this.value <= 0)
            {
                // Returning here skips the clamp, so the value stays at or below zero for the
                // final frame.
                this.isDestroy = true;
                return;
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
            // Removes the modifier on shutdown so that it does not outlive the property.
            this.characterEntity.RemoveSatisfactionModifyer(this.config.Satisfaction);
        }
    }
}
