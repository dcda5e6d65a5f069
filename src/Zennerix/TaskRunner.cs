/*
 * A MonoBehaviour that runs delayed and repeating callbacks from its Update. Tasks come from
 * per-type object pools. Each task carries a version number that grows whenever it is handed out
 * or released, so a caller holding a task and its version can cancel it only while that use of the
 * object lasts. Each frame a snapshot of the task list is ticked, and a task that reports
 * completion or throws is removed and returned to its pool.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zennerix
{
    [Obsolete("使用 TimerManager")]
    public class TaskRunner : SingletonMonoBehaviour<TaskRunner>
    {
        /// <summary>
        /// Handle type returned to callers, who pass it back to GetTaskLeftTime or CancelTask.
        /// </summary>
        public abstract class TaskObj
        {
            protected TaskObj() { }
        }

        private class StdTask : TaskObj
        {
            public int ver;
            public Action action;
            
            /// <summary>
            /// Runs once and reports done.
            /// </summary>
            public virtual bool Tick()
            {
                action();
                return true;
            }

            /// <summary>
            /// Bumping ver makes handles taken before the release stale.
            /// </summary>
            public virtual void OnRemove()
            {
                ver++;
                _baseTasks.Push(this);
            }

            private static Stack<StdTask> _baseTasks = new Stack<StdTask>();
            public static StdTask Get(Action action)
            {
                // On pool reuse ver keeps growing, so a new object gets 1 and its next use gets 3.
                var task = _baseTasks.Count > 0 ? _baseTasks.Pop() : new StdTask();
                task.action = action;
                task.ver++;
                return task;
            }
        }

        private class TimeTask : StdTask
        {
            public bool ignoreTimeScale;
            public float leftTriggerTime;

            /// <summary>
            /// Counts leftTriggerTime down by scaled or unscaled frame time and runs the action on
            /// the first tick where it reaches 0. A delay of 0 or less fires on the first tick.
            /// </summary>
            public override bool Tick()
            {
                leftTriggerTime -= ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
                if (leftTriggerTime <= 0)
                {
                    return base.Tick();
                }
                return false;
            }

            /// <summary>
            /// Overrides without calling the base, so a TimeTask goes back only to its own pool.
            /// </summary>
            public override void OnRemove()
            {
                ver++;
                _timeTasks.Push(this);
            }

            private static Stack<TimeTask> _timeTasks = new Stack<TimeTask>();
            public static StdTask Get(float delayTime, bool ignoreTimeScale, Action action)
            {
                var task = _timeTasks.Count > 0 ? _timeTasks.Pop() : new TimeTask();
                task.action = action;
                task.leftTriggerTime = delayTime;
                task.ignoreTimeScale = ignoreTimeScale;
                task.ver++;
                return task;
            }
        }

        private class RepeatTask : TimeTask
        {
            public float interval;

            /// <summary>
            /// Never reports done, so it leaves only through CancelTask or Cleanup. After firing,
            /// the interval is added to the overshoot: with interval 1 and 0.3 per frame it goes
            /// 0.7, 0.4, 0.1, -0.2, fires, then 0.8.
            /// </summary>
            public override bool Tick()
            {
                if (base.Tick())
                {
                    leftTriggerTime += interval;
                }
                return false;
            }

            public override void OnRemove()
            {
                ver++;
                _repeatTasks.Push(this);
            }
            private static Stack<RepeatTask> _repeatTasks = new Stack<RepeatTask>();
            public static StdTask Get(bool ignoreTimeScale, float interval, Action action)
            {
                var task = _repeatTasks.Count > 0 ? _repeatTasks.Pop() : new RepeatTask();
                task.action = action;
                task.leftTriggerTime = interval;
                task.ignoreTimeScale = ignoreTimeScale;
                task.interval = interval;
                task.ver++;
                return task;
            }
        }

        /// <summary>
        /// Live tasks, added by the Run methods and removed by RemoveTask.
        /// </summary>
        private List<StdTask> _tasks = new List<StdTask>(5);
        /// <summary>
        /// Snapshot for one TickTask, so actions that add or cancel tasks do not change the list
        /// being walked.
        /// </summary>
        private List<StdTask> _tasksRunning = new List<StdTask>(5);

        /// <summary>
        /// Only a task still in _tasks is released, so a task cancelled during its own action is
        /// not pooled twice.
        /// </summary>
        private bool RemoveTask(StdTask t)
        {
            bool remove = _tasks.Remove(t);
            if (remove) t.OnRemove();
            return remove;
        }

        private void TickTask()
        {
            _tasksRunning.AddRange(_tasks);

            var count = _tasksRunning.Count;
            for (var t = 0; t < count; t++)
            {
                var stdTask = _tasksRunning[t];
                bool complete = true; // 安全起见，出错时直接结束
                try
                {
                    complete = stdTask.Tick();
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }

                if (complete) RemoveTask(stdTask);
            }

            _tasksRunning.Clear();
        }

        /// <summary>
        /// Clears without OnRemove, so these tasks are not pooled again.
        /// </summary>
        private void OnDestroy()
        {
            _tasks.Clear();
        }

        private void Update()
        {
            TickTask();
        }

        public void RunDelayTask(float delayTime, bool ignoreTimeScale, Action action)
        {
            var delayTask = TimeTask.Get(delayTime, ignoreTimeScale, action);
            _tasks.Add(delayTask);
        }

        /// <summary>
        /// ver must be kept with the handle; CancelTask ignores a handle whose version no longer
        /// matches.
        /// </summary>
        public TaskObj RunDelayTask(out int ver, float delayTime, bool ignoreTimeScale, Action action)
        {
            var delayTask = TimeTask.Get(delayTime, ignoreTimeScale, action);
            _tasks.Add(delayTask);
            ver = delayTask.ver;
            return delayTask;
        }

        /// <summary>
        /// The interval also serves as the first delay.
        /// </summary>
        public TaskObj RunRepeatTask(out int ver, float interval, bool ignoreTimeScale, Action action)
        {
            var repeatTask = RepeatTask.Get(ignoreTimeScale, interval, action);
            _tasks.Add(repeatTask);
            ver = repeatTask.ver;
            return repeatTask;
        }

        /// <summary>
        /// Returns -1 for handles that are not time tasks, including null.
        /// </summary>
        public float GetTaskLeftTime(TaskObj tObj)
        {
            if(tObj is TimeTask task)return task.leftTriggerTime;
            return -1;
        }

        public void CancelTask(TaskObj tObj, int ver)
        {
            if(tObj is StdTask task)
                if (task.ver == ver) RemoveTask(task);
        }

        /// <summary>
        /// Walks backwards so removals do not shift unvisited entries, and removes every task whose
        /// delegate equals action.
        /// </summary>
        public void CancelTask(Action action)
        {
            for (int i = _tasks.Count - 1; i >= 0; i--)
            {
                if(_tasks[i].action==action)
                    RemoveTask(_tasks[i]);
            }
        }

        /// <summary>
        /// Drops all tasks without releasing them to the pools.
        /// </summary>
        public void Cleanup()
        {
            _tasks.Clear();
            _tasksRunning.Clear();
        }
    }
}
