using System;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    public static class EnumUtility
    {
        private static class Cache<T> where T : struct, Enum
        {
            public static readonly T[] Values = (T[])Enum.GetValues(typeof(T));
        }

        /// <summary>
        /// The values of the enum in declaration order; the array is shared, don't change it.
        /// </summary>
        public static T[] GetEnumValues<T>() where T : struct, Enum
        {
            return Cache<T>.Values;
        }

        /// <summary>
        /// A comparer for enum keys that does not box.
        /// </summary>
        public static IEqualityComparer<T> GetEqualityComparer<T>() where T : struct, Enum
        {
            return EqualityComparer<T>.Default;
        }
    }
}
