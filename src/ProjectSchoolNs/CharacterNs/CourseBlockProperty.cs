/*
 * A float property configured by the "CourseBlock" entry, whose value only changes from outside.
 * On each satisfaction update it applies the config's satisfaction modifier while the value
 * exceeds the threshold, and removes the modifier otherwise.
 */
using FrameworkNs;
using System;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 流失值：学生没有课可上（或学满未考过）时由 GameMathTools 按速率累加，恢复上课时清零并移除；
    /// 高于阈值时降低满意度（移除时由基类撤销）
    /// </summary>
    [Serializable]
    public class CourseBlockProperty : CommonCharacterConfigProperty_Float
    {
        private class CourseBlockPropertyFactory : CommonPropertyFactory<CourseBlockProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.CourseBlockProperty;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["CourseBlock"];
            }
        }

        /// <summary>
        /// The value is driven from outside (GameMathTools), so it does not change on its own.
        /// </summary>
        protected override void UpdateValue(float deltaTime)
        {
        }

        protected override void UpdateSatisfaction(float deltaTime)
        {
            // The comparison is strict, so a value exactly at the threshold counts as fine and
            // clears the modifier. The current value is passed along with the config's
            // Satisfaction entry.
            if (this.value > this.SatisfactionThreshold)
            {
                this.characterEntity.SetSatisfactionMdify(this.config.Satisfaction, this.value);
            }
            else
            {
                this.characterEntity.RemoveSatisfactionModifyer(this.config.Satisfaction);
            }
        }
    }
}
