/*
 * Comfort-style float property from the "Intestinal" config that starts at 1 and does not drift
 * with time. It falls only through AddShit, which turns the thirst used into a drop scaled by
 * MathConstValue.ShitRate and the final rate. Each update just clamps. Below the satisfaction
 * threshold a modifier is applied, and shutdown removes it.
 */
using System;
using ActorFinder;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 生理需求（如厕），1 为舒适。喝水消耗的口渴值按 ShitRate 转为肠道负担使其下降，
    /// 低于阈值时降低满意度；配置的行为（去厕所）在值降低时被排上日程，使用厕所服务后恢复
    /// </summary>
    [Serializable]
    public class IntestinalProperty : CommonCharacterConfigProperty_Float
    {
        private class IntestinalPropertyFactory : CommonPropertyFactory<IntestinalProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.IntestinalProperty;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return FrameworkNs.Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Intestinal"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1f;
        }

        /// <summary>
        /// thirstUsed 为这一帧喝水消耗的口渴值，如消耗 0.1、速率 1 时下降 0.07
        /// </summary>
        public void AddShit(float deltaTime, float thirstUsed)
        {
            // deltaTime is not used here; the drop depends only on how much thirst was used in
            // this call.
            this.value -= thirstUsed * MathConstValue.ShitRate * this.FinalValueRate;
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void UpdateValue(float deltaTime)
        {
            // Only clamps; nothing in this class raises the value back toward 1.
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // The comparison is strict, so a value equal to the threshold counts as comfortable.
            if (this.value < this.SatisfactionThreshold)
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
