using System;
using System.Collections.Generic;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Tracks which of its data were used in a pass: a pass is a scope, the data recorded in it
    /// get onUsed when the scope ends, every other tracked data gets onUnused.
    /// </summary>
    public class DataUsageTracker<T>
    {
        private readonly Action<T> onUsed;
        private readonly Action<T> onUnused;
        private readonly List<T> data = new List<T>();

        public DataUsageTracker(Action<T> onUsed, Action<T> onUnused)
        {
            this.onUsed = onUsed;
            this.onUnused = onUnused;
        }

        public void AddData(T item)
        {
            if (!data.Contains(item))
            {
                data.Add(item);
            }
        }

        public DataScope TakeScope()
        {
            return new DataScope(this);
        }

        public class DataScope : IDisposable
        {
            private DataUsageTracker<T> tracker;
            private readonly HashSet<T> used = new HashSet<T>();

            public DataScope(DataUsageTracker<T> tracker)
            {
                this.tracker = tracker;
            }

            /// <summary>
            /// Marks the item used in this pass and hands it back, for chained calls.
            /// </summary>
            public TItem Record<TItem>(TItem item) where TItem : T
            {
                used.Add(item);
                return item;
            }

            public void Dispose()
            {
                if (tracker == null)
                {
                    return;
                }
                foreach (var item in tracker.data)
                {
                    if (used.Contains(item))
                    {
                        tracker.onUsed?.Invoke(item);
                    }
                    else
                    {
                        tracker.onUnused?.Invoke(item);
                    }
                }
                tracker = null;
            }
        }
    }
}
