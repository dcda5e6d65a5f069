/*
 * Subscription interface for time-based task events. The abstract base keeps all subscribers in
 * one multicast TaskEvent delegate and leaves checking and resetting to subclasses.
 */
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    public interface ITimeTaskEvent
    {
        public void AddListener(TaskEvent taskEvent);
        public void RemoveListener(TaskEvent taskEvent);
    }

    public abstract class TimeTaskEventHandler : ITimeTaskEvent
    {
        /// <summary>
        /// 会在小于Owner现在的时间之后被调用，根据检测语句不同，无法精确匹配目标间隔时间
        /// </summary>
        /// <param name="gameDateTime"></param>
        public abstract void CheckAndInvokeChanged(Fenbemex.GameDateTime gameDateTime);

        public abstract void Reset();

        /// <summary>
        /// Subclasses invoke this when their condition is met. Removing a delegate that was never
        /// added leaves it unchanged.
        /// </summary>
        protected TaskEvent taskEvent;

        public void AddListener(TaskEvent taskEvent)
        {
            this.taskEvent += taskEvent;
        }

        public void RemoveListener(TaskEvent taskEvent)
        {
            this.taskEvent -= taskEvent;
        }
    }
}
