/*
 * Marker-like float property from the "Melancholy" config. Setup fixes the value at 1 and both
 * update hooks are empty, so the value never changes and the property applies no satisfaction
 * modifier of its own. Its presence alone carries the meaning.
 */
using FrameworkNs;
using System;

namespace ProjectSchoolNs.CharacterNs
{
    /// <summary>
    /// 郁闷：满意度过低时由角色加上，回升后移除；存在期间保持满值，自身不变化
    /// </summary>
    [Serializable]
    public class MelancholyProperty : CommonCharacterConfigProperty_Float
    {
        private class MelancholyPropertyFactory : CommonPropertyFactory<MelancholyProperty>
        {
            public override CharacterCustomPropertyType PropertyType => CharacterCustomPropertyType.MelancholyProperty;

            public override ICustomPropertyConfigBlock InitConfig()
            {
                return Module<CharacterPropertyModule>.Instance.CustomPropertyConfigDic["Melancholy"];
            }
        }

        protected override void OnSetup()
        {
            base.OnSetup();
            this.value = 1f;
        }

        /// <summary>
        /// Left empty so that the value stays at 1 for as long as the property exists.
        /// </summary>
        protected override void UpdateValue(float deltaTime)
        {

        }

        protected override void UpdateSatisfaction(float deltaTime)
        {

        }
    }
}
