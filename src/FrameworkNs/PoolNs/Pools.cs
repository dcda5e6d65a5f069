namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// The shared collection pools by collection kind: Pools.List&lt;T&gt;.Get hands out a pooled
    /// list that goes back when its scope is disposed.
    /// </summary>
    public static class Pools
    {
        public static class List<T>
        {
            public static CollectionPool.Scope<System.Collections.Generic.List<T>> Get(out System.Collections.Generic.List<T> list)
            {
                return CollectionPool.GetCollectionScope(out list);
            }
        }
    }
}
