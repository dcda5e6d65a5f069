/*
 * Integer property base whose add and multiply change the stored value with no clamping and then
 * fire OnSetValue.
 */
using System;

namespace ProjectSchoolNs.CharacterNs
{

    [Serializable]
    public abstract class CharacterCustomProperty_Int : AbstractCharacterProperty<int>
    {
        public void AddValue(int value)
        {
            this.value += value;
            OnSetValue();
        }

        public void MulValue(int value)
        {
            this.value *= value;
            OnSetValue();
        }
    }
}
