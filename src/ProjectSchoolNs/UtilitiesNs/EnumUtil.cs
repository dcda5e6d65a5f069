/*
 * Caches the distinct values of an enum type, both with and without its zero value. It also offers
 * a bit-set wrapper that treats each enum value as a bit position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ProjectSchoolNs.UtilitiesNs
{
    public static class EnumUtil<T> where T : Enum
    {
        public static readonly T[] values = ((T[])Enum.GetValues(typeof(T))).ToHashSet().ToArray();
        public static readonly T[] non0Values;

        static EnumUtil()
        {
            var nonZero = values.ToHashSet();
            nonZero.Remove(default);
            non0Values = nonZero.ToArray();
        }
        
        public struct Flags
        {
            public int value;

            public Flags(int value)
            {
                this.value = value;
            }
            
            public bool HasFlag(T flag)
            {
                // The enum's integer value is the bit index, not a mask: a flag whose value is 3
                // tests bit 3, which is the mask 8.
                return (this.value & (1 << Convert.ToInt32(flag))) > 0;
            }
            
            public IEnumerable<T> GetValues()
            {
                foreach (var v in EnumUtil<T>.values)
                {
                    if (this.HasFlag(v))
                    {
                        yield return v;
                    }
                }
            }
        }
    }
}
