/*
 * Runs scheduled calls of three kinds. Frame-count calls and time-based timers share one
 * dictionary keyed by id, while end-of-frame calls sit in a separate list. Update advances the
 * dictionary over a snapshot once per frame, and LateUpdate drains the list. Both go through
 * Invoke, which logs callback exceptions instead of passing them on. Ids come from one counter
 * starting at 1, so 0 never names a timer and TryRemoveTimer can use it as the empty value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs.ManagerNs;
using UnityEngine;

namespace FrameworkNs
{
    /// <summary>
    /// Calls back after a delay in seconds or frames, or repeatedly at an interval. Every add
    /// returns an id that RemoveTimer cancels with. Frame calls added during a frame run in a
    /// later frame; end-of-frame calls run after the frame's late update.
    /// </summary>
    public class TimerManager : Singleton<TimerManager>, IManager
    {
        private class Timer
        {
            public int Id;
            public bool ByFrame;
            public int FramesLeft;
            public float Interval;
            public float Elapsed;
            public int RepeatLeft;
            public TimeMode TimeMode;
            public TimerScope Scope;
            public Action Callback;
            public Action<TimerEventArgs> TickCallback;
            public TimerEventArgs Args;
        }

        private readonly Dictionary<int, Timer> timers = new Dictionary<int, Timer>();
        private readonly List<Timer> buffer = new List<Timer>();
        private readonly List<Timer> endFrameCalls = new List<Timer>();
        private int nextId = 1;

        protected override void OnCreateInstance()
        {
            _ = FrameworkBehaviour.Instance;
        }

        IEnumerator IManager.InitAsync()
        {
            yield break;
        }

        void IManager.Dispose()
        {
            timers.Clear();
            endFrameCalls.Clear();
        }

        private int Add(Timer timer)
        {
            timer.Id = nextId++;
            timers[timer.Id] = timer;
            return timer.Id;
        }

        /// <summary>
        /// Calls back every interval seconds, repeatCount times (forever when negative).
        /// </summary>
        public int AddTimer(float interval, int repeatCount, Action<TimerEventArgs> callback, TimeMode timeMode = TimeMode.Scale)
        {
            // Scope is not set, so these timers keep the default TimerScope value. Only positive
            // counts are counted down, so a count of 0 also repeats without end.
            return Add(new Timer
            {
                Interval = interval,
                RepeatLeft = repeatCount,
                TimeMode = timeMode,
                TickCallback = callback,
                Args = new TimerEventArgs { Interval = interval },
            });
        }

        public int AddDelayCall(float delay, TimeMode timeMode = TimeMode.Scale, Action callback = null,
            TimerScope scope = TimerScope.Global)
        {
            return Add(new Timer { Interval = delay, RepeatLeft = 1, TimeMode = timeMode, Callback = callback, Scope = scope });
        }

        public int AddDelayFrameCall(int frameCount, Action callback, TimerScope scope = TimerScope.Global)
        {
            // A count below 1 is raised to 1, and a count of 1 runs at the first Update after the
            // call.
            return Add(new Timer { ByFrame = true, FramesLeft = Math.Max(1, frameCount), Callback = callback, Scope = scope });
        }

        public int AddNextFrameCall(Action callback, TimerScope scope = TimerScope.Global)
        {
            return AddDelayFrameCall(1, callback, scope);
        }

        public int AddEndFrameCall(Action callback)
        {
            // Not stored in timers, so Update and ClearScope never see it, yet it still takes an
            // id from the shared counter.
            var timer = new Timer { Id = nextId++, Callback = callback };
            endFrameCalls.Add(timer);
            return timer.Id;
        }

        public bool RemoveTimer(int timerId)
        {
            return timers.Remove(timerId) || endFrameCalls.RemoveAll(t => t.Id == timerId) > 0;
        }

        /// <summary>
        /// Removes the timer and resets the id to 0.
        /// </summary>
        public bool TryRemoveTimer(ref int timerId)
        {
            var removed = timerId != 0 && RemoveTimer(timerId);
            timerId = 0;
            return removed;
        }

        /// <summary>
        /// Drops the frame and delay calls of the scope.
        /// </summary>
        public void ClearScope(TimerScope scope)
        {
            foreach (var timer in new List<Timer>(timers.Values))
            {
                if (timer.Scope == scope)
                {
                    timers.Remove(timer.Id);
                }
            }
        }

        private static float GetDeltaTime(TimeMode timeMode)
        {
            return timeMode == TimeMode.Scale ? Time.deltaTime : Time.unscaledDeltaTime;
        }

        internal void Update()
        {
            buffer.Clear();
            // The snapshot lets callbacks add or remove timers. Timers added now wait for the next
            // Update, and timers removed now are skipped by the ContainsKey check.
            buffer.AddRange(timers.Values);
            foreach (var timer in buffer)
            {
                if (!timers.ContainsKey(timer.Id))
                {
                    continue;
                }
                if (timer.ByFrame)
                {
                    // Example: a delay of 3 frames goes 3 to 2 and 2 to 1 in two Updates, then
                    // reaches 0 in the third, where it is removed and called.
                    if (--timer.FramesLeft > 0)
                    {
                        continue;
                    }
                    // Removed before the call, so the callback may schedule again and RemoveTimer
                    // on this id returns false.
                    timers.Remove(timer.Id);
                    Invoke(timer);
                    continue;
                }
                timer.Elapsed += GetDeltaTime(timer.TimeMode);
                // Catches up on several intervals in one frame: with an interval of 0.1 and a 0.25
                // s frame, it fires twice and carries 0.05 over. With RepeatLeft 2, the second
                // firing reaches 0 and removes the timer before its last call. ContainsKey stops
                // the catch-up once a callback removes the timer.
                while (timer.Elapsed >= timer.Interval && timers.ContainsKey(timer.Id))
                {
                    timer.Elapsed -= timer.Interval;
                    if (timer.RepeatLeft > 0 && --timer.RepeatLeft == 0)
                    {
                        timers.Remove(timer.Id);
                    }
                    Invoke(timer);
                    // Subtracting a zero or negative interval never brings Elapsed below it, so
                    // without this break the loop would not end; such timers fire once per frame.
                    if (timer.Interval <= 0)
                    {
                        break;
                    }
                }
            }
        }

        internal void LateUpdate()
        {
            if (endFrameCalls.Count == 0)
            {
                return;
            }
            // Moving the list into buffer before calling means end-of-frame calls added by a
            // callback wait for the next LateUpdate, and RemoveTimer can no longer reach the calls
            // taken here.
            buffer.Clear();
            buffer.AddRange(endFrameCalls);
            endFrameCalls.Clear();
            foreach (var timer in buffer)
            {
                Invoke(timer);
            }
        }

        private static void Invoke(Timer timer)
        {
            try
            {
                // Tick callbacks get the shared Args with the timer id set and a count raised by
                // one on each firing.
                if (timer.TickCallback != null)
                {
                    timer.Args.TimerId = timer.Id;
                    timer.Args.Count++;
                    timer.TickCallback(timer.Args);
                }
                else
                {
                    timer.Callback?.Invoke();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }
}
