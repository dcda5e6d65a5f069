using System.Collections.Generic;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// Collections copied into pooled ones.
    /// </summary>
    public static class CollectionEx
    {
        /// <summary>
        /// A pooled list holding the items, recycled when the scope is disposed.
        /// </summary>
        public static CollectionPool.Scope<List<T>> ToPoolListScope<T>(this IEnumerable<T> source, out List<T> list)
        {
            var scope = CollectionPool.GetCollectionScope(out list);
            list.AddRange(source);
            return scope;
        }

        public static CollectionPool.Scope<List<T>> ToPoolListScope<T>(this IEnumerable<T> source)
        {
            return ToPoolListScope(source, out _);
        }
    }
}
