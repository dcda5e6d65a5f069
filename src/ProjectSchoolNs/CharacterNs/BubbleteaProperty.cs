/*
 * Models a student's bubble-tea craving like the other drink needs. The value starts full at 1 and
 * drains each update, and below the satisfaction threshold the character carries the config's
 * satisfaction modifier scaled by the value.
 */
using FrameworkNs;
using System;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 奶茶属性
    /// </summary>
    [Serializable]
    public class BubbleteaProperty : CommonCharacterConfigProperty_Float
    {
        private class BubbleteaPropertyFactory : CommonPropertyFactory<BubbleteaProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.Bubbletea;
            public override object DefaultPropertyValue => 1f;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Bubbletea"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            // Overrides whatever the base setup left, so each new instance starts full, matching
            // the factory default of 1.
            this.value = 1f;
        }


        protected override void UpdateSatisfaction(float deltaTime)
        {
            // Setting or removing runs on every update, so the modifier follows the value up and
            // down across the threshold.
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
            // A non-Student job ends the trait by flagging isDestroy and skipping the drain; a
            // null job is not affected.
            if (this.characterEntity.CharacterInfo.Job != null && (this.characterEntity.CharacterInfo.Job as Student) == null)
            {
                this.isDestroy = true;
                return;
            }
            this.value -= deltaTime * FinalValueRate;
            this.value = Mathf.Clamp(this.value, config.propertyRange.x, config.propertyRange.y);
        }

        protected override void OnShutdown()
        {
            base.OnShutdown();
        }
    }
}
