/*
 * Holds four float stats. Clone makes a memberwise copy, which fully copies them because every
 * field is a float, and SetTo writes each value into the matching raw value of a character's base
 * property.
 */
using System;
using Zennerix.CharacterSystem;

namespace ProjectSchoolNs.LiveNs
{
    /// <summary>
    /// 观众角色的四项基础属性，随观众存档，新观众取平台配置的默认值
    /// </summary>
    [Serializable]
    public class LiveUserProperty
    {
        public float Perceptivity;
        public float Intelligence;
        public float Memory;
        public float Corporeity;

        public LiveUserProperty Clone()
        {
            return (LiveUserProperty)MemberwiseClone();
        }

        public void SetTo(BaseProperty baseProperty)
        {
            baseProperty.perceptivity.RawValue = Perceptivity;
            baseProperty.intelligence.RawValue = Intelligence;
            baseProperty.memory.RawValue = Memory;
            baseProperty.corporeity.RawValue = Corporeity;
        }
    }
}
