/*
 * Raises periodic events on game time. OnLoad registers a 20-minute and a 5-minute interval
 * handler, and every Update passes the current GameDateTime to each handler. Callers subscribe
 * through TwentyMinutesEvent and FiveMinutesEvent, and OnUnload resets the handlers and empties
 * the list.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using Fenbemex;
using UnityEngine;

namespace ProjectSchoolNs.TimeNs
{
    /// <summary>
    ///     时间任务模块，用于处理时间相关的任务
    /// </summary>
    public class TimeTaskSubModule : TimeSubModule
    {
        /// <summary>
        /// 每过了20min会调用，小于当前时间
        /// </summary>
        private TimeTaskEventHandler twentyMinutesEvent = new MinuteIntervalTaskHandler(20);

        /// <summary>
        /// The first call records a baseline. Later calls fire once the difference's Minutes
        /// exceeds the interval and then move the baseline to that time. Example with interval 20:
        /// a difference reporting 20 does not fire but 21 does, so the next interval is measured
        /// from that update rather than from the exact boundary.
        /// </summary>
        private class MinuteIntervalTaskHandler : TimeTaskEventHandler
        {
            private int count;
            private bool inited;
            private int intervalMinutes;
            private GameDateTime previousGameDateTime;

            public MinuteIntervalTaskHandler(int intervalMinutes)
            {
                this.intervalMinutes = intervalMinutes;
            }

            /// <summary>
            /// 满足时间段会调用，小于或等于当前时间
            /// </summary>
            /// <param name="gameDateTime"></param>
            public override void CheckAndInvokeChanged(GameDateTime gameDateTime)
            {
                if (!inited)
                {
                    previousGameDateTime = gameDateTime;
                    inited = true;
                }

                if ((gameDateTime - previousGameDateTime).Minutes > intervalMinutes)
                {
                    count++;
                    previousGameDateTime = gameDateTime;

                    try
                    {
                        // Listener exceptions are logged so that the remaining handlers still get
                        // checked in this Update.
                        taskEvent?.Invoke();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }

            /// <summary>
            /// Clearing inited makes the next check take a fresh baseline. Subscribers in taskEvent
            /// are kept.
            /// </summary>
            public override void Reset()
            {
                count = 0;
                inited = false;
            }
        }

        private TimeTaskEventHandler fiveMinutesEvent = new MinuteIntervalTaskHandler(5);

        private List<TimeTaskEventHandler> timeTaskEventHandlers = new List<TimeTaskEventHandler>();

        public ITimeTaskEvent TwentyMinutesEvent => twentyMinutesEvent;

        public ITimeTaskEvent FiveMinutesEvent => fiveMinutesEvent;

        protected override void OnLoad()
        {
            base.OnLoad();

            timeTaskEventHandlers.Add(twentyMinutesEvent);
            timeTaskEventHandlers.Add(fiveMinutesEvent);
        }

        protected override void OnUnload()
        {
            for (var i = 0; i < timeTaskEventHandlers.Count; i++)
            {
                var handler = timeTaskEventHandlers[i];
                handler.Reset();
            }

            // Cleared so that a following OnLoad adds each handler once rather than twice.
            timeTaskEventHandlers.Clear();
            base.OnUnload();
        }

        public override void Update(GameDateTime gameDateTime)
        {
            base.Update(gameDateTime);
            for (var i = 0; i < timeTaskEventHandlers.Count; i++)
            {
                var handler = timeTaskEventHandlers[i];
                handler.CheckAndInvokeChanged(gameDateTime);
            }
        }
    }
}
