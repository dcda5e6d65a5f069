using System;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    public static class ComparerUtil
    {
        /// <summary>
        /// A comparison that orders by the key, ascending.
        /// </summary>
        public static Comparison<T> CreateComparison<T, TKey>(Func<T, TKey> keySelector)
        {
            var comparer = Comparer<TKey>.Default;
            return (a, b) => comparer.Compare(keySelector(a), keySelector(b));
        }
    }
}
