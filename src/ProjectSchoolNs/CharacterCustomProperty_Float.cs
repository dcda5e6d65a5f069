/*
 * Supplies an equality comparer for the property-type enum and a marker attribute. It also defines
 * the float property base, whose add and multiply can clamp to [0,1], and a factory base that sums
 * the values of float properties.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using Zennerix.CharacterSystem;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    public class CharacterCustomPropertyTypeComparer : IEqualityComparer<CharacterCustomPropertyType>
    {
        public bool Equals(CharacterCustomPropertyType x, CharacterCustomPropertyType y)
        {
            return x == y;
        }

        public int GetHashCode(CharacterCustomPropertyType obj)
        {
            // The hash is the enum's integer value, so equal types always hash the same.
            return (int)obj;
        }
        
        public static CharacterCustomPropertyTypeComparer Comparer = new CharacterCustomPropertyTypeComparer();

    }
    
    public class CharacterCustomPropertyTypeAttribute : Attribute
    {
        
    }
}

namespace ProjectSchoolNs.CharacterNs
{
    [Serializable]
    public abstract class CharacterCustomProperty_Float : AbstractCharacterProperty<float>
    {
        public readonly Property<float> speedFactor = new Property<float> { RawValue = 1 };
        
        /// <summary>
        /// With clamping, 0.8 + 0.5 gives 1 and 0.2 − 0.5 gives 0. Without clamping the raw sum is
        /// stored. OnSetValue fires in both cases.
        /// </summary>
        public void AddValue(float value, bool clamp01 = true)
        {
            if (clamp01)
            {
                this.value = Mathf.Clamp01(this.value + value);
            }
            else
            {
                this.value += value;
            }
            OnSetValue();
        }
        
        /// <summary>
        /// With clamping, 0.6 × 2 gives 1 and any negative factor gives 0.
        /// </summary>
        public void MulValue(float value, bool clamp01 = true)
        {
            if (clamp01)
            {
                this.value = Mathf.Clamp01(this.value * value);
            }
            else
            {
                this.value *= value;
            }
            OnSetValue();
        }
        
        public abstract class FloatPropertyFactory<TProperty> : AbstractCharacterPropertyFactory<TProperty, float>
            where TProperty : class , ICharacterCustomProperty , new()
        {
            /// <summary>
            /// Adds the Value of each list entry that is a float property and skips entries that
            /// are null or of another kind. An empty list yields 0. The result is a boxed float.
            /// </summary>
            public override object PropertyAddition(IList<ICharacterCustomProperty> properties)
            {
                float value = 0f;
                for (int i = 0; i < properties.Count; i++)
                {
                    CharacterCustomProperty_Float current = properties[i] as CharacterCustomProperty_Float;
                    if (current != null)
                    {
                        value += current.Value;
                    }
                }
                return value;
            }
        }
    }
}
