using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace FrameworkNs.UtilitiesNs
{
    /// <summary>
    /// Updates the items of a list a few at a time over several frames. A pass over the list
    /// starts at most every UpdateInterval seconds; a pass is spread over MaxDurationFrame frames
    /// (all in one frame when 0), at most MaxElementsPerUpdate items a frame (no limit when 0),
    /// and stops a frame's work after UpdateDuration seconds (no limit when 0). The list is read
    /// live, so items added or removed later are seen.
    /// </summary>
    public class FrameSpreadUpdater<T>
    {
        protected readonly IReadOnlyList<T> listToUpdate;
        private readonly Action<float, T> updateAction;

        protected int currentIndex;
        protected int elementsPerUpdate;

        private float passStartTime = float.NegativeInfinity;
        private float passDeltaTime;
        private readonly Stopwatch stopwatch = new Stopwatch();

        public float UpdateInterval { get; set; }

        public float UpdateDuration { get; set; }

        public int MaxElementsPerUpdate { get; set; }

        public int MaxDurationFrame { get; set; }

        /// <summary>
        /// updateAction gets the time since the item's previous pass and the item.
        /// </summary>
        public FrameSpreadUpdater(IReadOnlyList<T> listToUpdate, Action<float, T> updateAction)
        {
            this.listToUpdate = listToUpdate;
            this.updateAction = updateAction;
            currentIndex = int.MaxValue;
        }

        /// <summary>
        /// Call once a frame. deltaTime, when given, is passed on instead of the time since the
        /// previous pass.
        /// </summary>
        public virtual void Update(float deltaTime = 0f)
        {
            float now = UnityEngine.Time.time;
            if (currentIndex >= listToUpdate.Count)
            {
                if (now - passStartTime < UpdateInterval)
                {
                    return;
                }
                passDeltaTime = float.IsInfinity(passStartTime) ? 0f : now - passStartTime;
                passStartTime = now;
                currentIndex = 0;
                int count = listToUpdate.Count;
                elementsPerUpdate = MaxDurationFrame > 0 ? (count + MaxDurationFrame - 1) / MaxDurationFrame : count;
                if (MaxElementsPerUpdate > 0)
                {
                    elementsPerUpdate = Math.Min(elementsPerUpdate, MaxElementsPerUpdate);
                }
                elementsPerUpdate = Math.Max(elementsPerUpdate, 1);
            }
            UpdateElements(deltaTime > 0f ? deltaTime : passDeltaTime);
        }

        /// <summary>
        /// Updates up to elementsPerUpdate items from currentIndex on; returns how many.
        /// </summary>
        protected virtual int UpdateElements(float deltaTime)
        {
            int updatedCount = 0;
            stopwatch.Restart();
            while (updatedCount < elementsPerUpdate && currentIndex < listToUpdate.Count)
            {
                updateAction?.Invoke(deltaTime, listToUpdate[currentIndex++]);
                updatedCount++;
                if (UpdateDuration > 0f && stopwatch.Elapsed.TotalSeconds >= UpdateDuration)
                {
                    break;
                }
            }
            return updatedCount;
        }
    }
}
