using System.Collections.Generic;

namespace FrameworkNs.PoolNs
{
    /// <summary>
    /// The framework's pools as an object (Framework.PoolMgr); it hands out the shared pools of
    /// CollectionPool.
    /// </summary>
    public class CollectionPoolManager
    {
        public CollectionPool.HashSetScope<T> GetHashSetScope<T>(out HashSet<T> hashSet)
        {
            return CollectionPool.GetHashSetScope(out hashSet);
        }
    }
}
