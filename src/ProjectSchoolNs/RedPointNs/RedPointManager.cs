/*
 * A singleton manager that fronts a RedPointContainer. It forwards listener registration, queries,
 * and additions and removals of red points, and supplies pooled NumberRedPoint instances for the
 * count-based calls. Type configs from RedPointConfig are indexed by type, for icons and for
 * priority sorting. IManager.InitAsync must run before any other call, since the container, pool
 * delegates and sort comparison are set only in Init. Clean replaces the container with an empty
 * one, leaving the old points and listeners behind with it.
 */
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.PoolNs;
using FrameworkNs.RedPointNs;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ProjectSchoolNs.RedPointNs
{
    public partial class RedPointManager : Singleton<RedPointManager>, IManager
    {
        /// <summary>
        /// A pool of NumberRedPoint built with a factory. The container takes points from it and
        /// returns them through the two delegates below.
        /// </summary>
        private readonly ObjectPool<NumberRedPoint> redPointPool = new ObjectPool<NumberRedPoint>(() => new NumberRedPoint());
        /// <summary>
        /// Set once in Init from the pool's TakeOne and Recycle, and passed to every count-based
        /// add or remove.
        /// </summary>
        private Func<NumberRedPoint> createRedPointFunc;
        private Action<NumberRedPoint> recycleRedPointFunc;
        private readonly Dictionary<RedPointType, RedPointTypeConfig> redPointTypeConfigs = new Dictionary<RedPointType, RedPointTypeConfig>();

        private RedPointConfig redPointConfig;
        public RedPointConfig RedPointConfig => redPointConfig;

        private RedPointContainer redPointContainer;

        private Comparison<IRedPoint> redPointSortMethod;

        /// <summary>
        /// Sorts by descending Priority, and a type with no config counts as priority 0. For
        /// example, x at 5 and y at 2 give Compare(2, 5), which is negative, so x sorts first.
        /// </summary>
        private int RedPointComparison(IRedPoint x, IRedPoint y)
        {
            RedPointTypeConfig xConfig = GetRedPointTypeConfig((RedPointType)x.TypeId);
            RedPointTypeConfig yConfig = GetRedPointTypeConfig((RedPointType)y.TypeId);
            int xPriority = xConfig != null ? xConfig.Priority : 0;
            int yPriority = yConfig != null ? yConfig.Priority : 0;

            return Comparer<int>.Default.Compare(yPriority, xPriority);
        }

        public void SortRedPoint(List<IRedPoint> redPoints)
        {
            // List.Sort is not stable, so points with equal priority can come out in any order.
            redPoints.Sort(redPointSortMethod);
        }

        public RedPointTypeConfig GetRedPointTypeConfig(RedPointType redPointType)
        {
            if (redPointTypeConfigs.TryGetValue(redPointType, out RedPointTypeConfig config)) {
                return config;
            }
            return null;
        }

        public IRedPointHolder AddListener(string fullName, OnPointChanged onPointChanged)
        {
            return redPointContainer.AddListener(fullName, onPointChanged);
        }

        public void RemoveListener(string fullName, OnPointChanged onPointChanged)
        {
            redPointContainer.RemoveListener(fullName, onPointChanged);
        }

        public IRedPointHolder AddListener(IReadOnlyList<string> fullNames, OnPointChanged onPointChanged)
        {
            return redPointContainer.AddListener(fullNames, onPointChanged);
        }

        public void RemoveListener(IReadOnlyList<string> fullNames, OnPointChanged onPointChanged)
        {
            redPointContainer.RemoveListener(fullNames, onPointChanged);
        }

        public void GetRedPoints<T>(string fullName, int typeId, ICollection<T> collection) where T : IRedPoint
        {
            redPointContainer.GetRedPoints(fullName, typeId, collection);
        }

        public void GetRedPointCount(string fullName, int typeId)
        {
            redPointContainer.GetRedPointCount(fullName, typeId);
        }

        public int GetRedPointNumber(string fullName)
        {
            return redPointContainer.GetRedPointCount<NumberRedPoint>(fullName);
        }

        public IRedPointHolder AddRedPointNumber(string fullName)
        {
            // Adds one pooled NumberRedPoint; the count overload adds that many.
            return redPointContainer.AddRedPoint(fullName, 1, createRedPointFunc);
        }

        public IRedPointHolder AddRedPointNumber(string fullName, int count)
        {
            return redPointContainer.AddRedPoint(fullName, count, createRedPointFunc);
        }

        public bool RemoveRedPointNumber(string fullName)
        {
            // Removed number points go back to the pool through the recycle delegate, and the bool
            // comes from the container.
            return redPointContainer.RemoveRedPoint(fullName, 1, recycleRedPointFunc);
        }

        public bool RemoveRedPointNumber(string fullName, int count)
        {
            return redPointContainer.RemoveRedPoint(fullName, count, recycleRedPointFunc);
        }

        public int SetRedPointNumber(string fullName, int count)
        {
            // Works by the difference from the current Number count. For example, current 5 and
            // target 2 removes 3, while current 2 and target 5 adds 3. It returns the requested
            // count, not a value read back.
            int curCount = redPointContainer.GetRedPointCount<NumberRedPoint>(fullName);
            // Equal counts return early, so no add or remove reaches the container or its
            // listeners.
            if (curCount == count) {
                return count;
            }

            if (curCount > count) {
                int removeCount = curCount - count;
                redPointContainer.RemoveRedPoint(fullName, removeCount, recycleRedPointFunc);
            }
            else {
                int addCount = count - curCount;
                redPointContainer.AddRedPoint(fullName, addCount, createRedPointFunc);
            }

            return count;
        }

        public bool ClearRedPointNumber(string fullName)
        {
            // Clears the Number points and recycles them into the pool.
            return redPointContainer.ClearRedPoint(fullName, recycleRedPointFunc);
        }

        public IRedPointHolder GetRedPointHolder(string fullName)
        {
            return redPointContainer.GetRedPointHolder(fullName);
        }

        public IRedPointHolder GetRedPointHolder(IList<string> fullNames)
        {
            return redPointContainer.GetRedPointHolder(fullNames);
        }

        public bool HasRedPoint(string fullName, int typeId = 0)
        {
            return redPointContainer.HasRedPoint(fullName, typeId);
        }

        public bool HasRedPoint<T>(string fullName, int typeId = 0) where T : IRedPoint
        {
            return redPointContainer.HasRedPoint<T>(fullName, typeId);
        }

        public bool HasRedPoint(string fullName, IRedPoint redPoint)
        {
            return redPointContainer.HasRedPoint(fullName, redPoint);
        }

        public IRedPointHolder AddRedPoint(string fullName, IRedPoint redPoint)
        {
            // Adds a point the caller owns, such as one held by RedPointHandler or a shared
            // TypeRedPoint; it is not taken from the pool.
            return redPointContainer.AddRedPoint(fullName, redPoint);
        }

        public bool RemoveRedPoint(string fullName, IRedPoint redPoint)
        {
            return redPointContainer.RemoveRedPoint(fullName, redPoint);
        }

        public bool RemoveRedPoint<T>(string fullName) where T : IRedPoint
        {
            // Passes a null recycle delegate, so removed points are not returned to the pool.
            return redPointContainer.RemoveRedPoint<T>(fullName, 1, null);
        }

        /// <summary>重置FullName下所有RedPoint</summary>
        public bool ClearRedPoint<T>(string fullName) where T : IRedPoint
        {
            // This also passes no recycle delegate.
            return redPointContainer.ClearRedPoint<T>(fullName, null);
        }

        /// <summary>删除FullName下所有RedPoint</summary>
        public bool ClearAllRedPoint(string fullName)
        {
            return redPointContainer.ClearAllRedPoint(fullName);
        }

        public void Clean()
        {
            redPointContainer = new RedPointContainer();
        }

        /// <summary>
        /// Reads the type configs, hooks the pool delegates and the sort, and starts an empty
        /// container.
        /// </summary>
        private void Init()
        {
            // A missing config or type list leaves the table empty. Every type then sorts as
            // priority 0, and GetRedPointTypeConfig returns null.
            redPointConfig = Framework.ConfigMgr.GetConfig<RedPointConfig>();
            redPointTypeConfigs.Clear();
            if (redPointConfig != null && redPointConfig.RedPointTypeConfigs != null)
            {
                foreach (var config in redPointConfig.RedPointTypeConfigs)
                {
                    // This is an indexer assignment, so when two entries share a Type, the later
                    // one wins.
                    redPointTypeConfigs[config.Type] = config;
                }
            }

            createRedPointFunc = redPointPool.TakeOne;
            recycleRedPointFunc = redPointPool.Recycle;
            redPointSortMethod = RedPointComparison;
            redPointContainer = new RedPointContainer();
        }

        #region IManager
        IEnumerator IManager.InitAsync()
        {
            // Init runs synchronously, and the coroutine ends without waiting a frame.
            Init();

            yield break;
        }

        void IManager.Dispose()
        {

        }
        #endregion
    }
}
