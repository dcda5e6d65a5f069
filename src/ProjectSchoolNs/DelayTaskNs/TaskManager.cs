/*
 * Runs delayed callbacks once per frame from a MonoProxy update hook, which OnStart creates and
 * OnStop destroys. AddDelayCall only queues a task in newTasks. The next OnUpdate moves queued
 * tasks into tasks, ticks each unfinished one, marks finished ones in toRemoveTaskIds and removes
 * them at the end of the same pass. A task that finishes during its own Update is dropped on the
 * following frame, when the loop sees IsFinish before ticking it. Handles from TaskId.CreateHandle
 * let callers read or set progress and close a task by flagging it finished.
 */
using System;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs.DelayTaskNs
{
    //延迟任务。
    [After(typeof(TimeModule))]
    public class TaskModule : Module<TaskModule>
    {
        /// <summary>
        /// Its OnUpdate event drives every task tick.
        /// </summary>
        private MonoProxy monoProxy;
        private Dictionary<TaskId, ITask> tasks = new Dictionary<TaskId, ITask>();
        /// <summary>
        /// Holds tasks added since the last update. Keeping them apart from tasks means a callback
        /// that calls AddDelayCall while tasks is being enumerated does not change that dictionary
        /// mid-loop.
        /// </summary>
        private Dictionary<TaskId, ITask> newTasks = new Dictionary<TaskId, ITask>();
        /// <summary>
        /// Ids gathered during the run loop are removed from tasks only after the loop, because a
        /// Dictionary cannot be changed while it is enumerated. The set is cleared at the end of
        /// every update.
        /// </summary>
        private HashSet<TaskId> toRemoveTaskIds = new HashSet<TaskId>();
        /// <summary>
        /// Last issued id. It is pre-incremented, so the first id is 1 and every issued id is
        /// Valid. OnStop does not reset it, so ids keep rising across restarts.
        /// </summary>
        private int taskIdNumber;
        
        protected override void OnStart()
        {
            base.OnStart();
            MonoProxyUtil.Create(this, out monoProxy);
            monoProxy.OnUpdate += OnUpdate;
        }

        private void OnUpdate()
        {
            if (newTasks.Count > 0) //添加新任务
            {
                foreach (var (taskId, task) in newTasks)
                {
                    if (toRemoveTaskIds.Contains(task.Id))
                    {
                        //添加的新任务再这帧立刻移除了
                        continue;
                    }

                    tasks[task.Id] = task;
                }

                // Cleared after promotion so each queued task is promoted once.
                newTasks.Clear();
            }

            if (tasks.Count > 0) //跑任务
            {
                foreach (var (taskId, task) in tasks)
                {
                    if (toRemoveTaskIds.Contains(task.Id))
                    {
                        //这任务立刻关闭了,之后会移除掉
                        continue;
                    }

                    // A task flagged finished, by its own Update or by a handle's Close, is queued
                    // for removal without being ticked again.
                    if (task.IsFinish)
                    {
                        toRemoveTaskIds.Add(task.Id);
                    }
                    else
                    {
                        // Callbacks run here. Anything they add through AddDelayCall lands in
                        // newTasks and is first ticked on the next frame.
                        task.Update();
                    }
                }
            }

            if (toRemoveTaskIds.Count > 0) //移除任务
            {
                foreach (var taskId in toRemoveTaskIds)
                {
                    tasks.Remove(taskId);
                }

                toRemoveTaskIds.Clear();
            }
        }

        protected override void OnStop()
        {
            // Pending and running tasks are dropped without their callbacks being invoked.
            tasks.Clear();
            newTasks.Clear();
            toRemoveTaskIds.Clear();
            MonoProxyUtil.Destroy(ref monoProxy);
            base.OnStop();
        }

        /// <summary>
        /// Counts delayTime in game time, or in real time when ignoreTimeScale is true. The task is
        /// not ticked until the next OnUpdate. Example: delayTime 1 with 0.4 s frames fires on the
        /// third tick, when Time reaches 1.2.
        /// </summary>
        public TaskId AddDelayCall(float delayTime, bool ignoreTimeScale, Action callback)
        {
            var delayTask = new DelayTask
            {
                Id = new TaskId() {Id = ++taskIdNumber},
                IgnoreTimeScale = ignoreTimeScale,
                Duration = delayTime,
                Time = 0,
                OnTimeSUp = callback
            };
            newTasks[delayTask.Id] = delayTask;
            return delayTask.Id;
        }

        /// <summary>
        /// Looks only in newTasks, so a handle is returned only for a task added since the last
        /// update. Once the task has moved into tasks, or for an unknown id, the result is null.
        /// </summary>
        public ITaskHandle CreateTaskHandle(TaskId taskId)
        {
            if (newTasks.TryGetValue(taskId, out var task))
            {
                return new TaskHandle(task);
            }

            return null;
        }

        private interface ITask
        {
            TaskId Id { get; }
            bool IsFinish { get; set; }
            void Update();
        }

        /// <summary>
        /// One-shot timer that finishes and fires OnTimeSUp once Time reaches Duration.
        /// </summary>
        private class DelayTask : ITask
        {
            public TaskId Id;
            public bool IgnoreTimeScale;
            public float Duration;
            public float Time;
            public Action OnTimeSUp;
            public Action OnUpdate;

            public bool IsFinish;
            TaskId ITask.Id => Id;

            bool ITask.IsFinish
            {
                get => IsFinish;
                set => IsFinish = value;
            }

            public void Update()
            {
                // Scaled time comes from TimeModule.Instance.GameDeltaTime and unscaled time from
                // Unity's unscaledDeltaTime.
                Time += IgnoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : TimeModule.Instance.GameDeltaTime;
                OnUpdate?.Invoke();
                // With a Duration of 0 or less, the first tick already passes this check and
                // fires.
                if (Time < Duration) return;
                Time = 0;
                // Set before the callback runs, so the task is already finished when OnTimeSUp is
                // invoked.
                IsFinish = true;
                OnTimeSUp?.Invoke();
            }
        }

        /// <summary>
        /// Fires OnTimeSUp every Duration seconds. A RepeatCount of 0 or less repeats until the
        /// task is closed.
        /// </summary>
        private class RepeatTask : ITask
        {
            public TaskId Id;
            public bool IgnoreTimeScale;
            public float Duration;
            public float Time;
            public int Count;
            public int RepeatCount;
            public Action OnTimeSUp;
            public Action OnUpdate;

            public bool IsFinish;
            TaskId ITask.Id => Id;

            bool ITask.IsFinish
            {
                get => IsFinish;
                set => IsFinish = value;
            }

            public void Update()
            {
                Time += IgnoreTimeScale ? UnityEngine.Time.unscaledDeltaTime : TimeModule.Instance.GameDeltaTime;
                OnUpdate?.Invoke();
                if (Time < Duration) return;
                // Resetting to 0 discards the overshoot. With Duration 1 and a tick that reaches
                // 1.2, the next period starts from 0, not 0.2.
                Time = 0;
                Count++;
                // Example: RepeatCount 3 fires three times and finishes on the third, when Count
                // is 3.
                if (RepeatCount > 0 && Count >= RepeatCount)
                {
                    IsFinish = true;
                }

                OnTimeSUp?.Invoke();
            }
        }

        /// <summary>
        /// Keeps a reference to the task, so reads and writes act on the live task.
        /// </summary>
        private class TaskHandle : ITaskHandle
        {
            private ITask task;

            public TaskHandle(ITask value)
            {
                this.task = value;
            }

            TaskId ITaskHandle.Id => task.Id;

            /// <summary>
            /// Always 0 for DelayTask. For RepeatTask it is the number of completed periods.
            /// </summary>
            public int TriggerCount => task switch
            {
                DelayTask => 0,
                RepeatTask t => t.Count,
                _ => 0
            };

            public float Progress
            {
                get
                {
                    switch (task)
                    {
                        // Fraction of the current period that has elapsed. A Duration of 0 gives
                        // NaN or infinity from float division.
                        case DelayTask t: return t.Time / t.Duration;
                        case RepeatTask t: return t.Time / t.Duration;
                        default: return 0;
                    }
                }
                set
                {
                    switch (task)
                    {
                        case DelayTask t:
                            // Example: Duration 4 and value 0.5 set Time to 2. A value of 1 or
                            // more lets the next tick fire.
                            t.Time = t.Duration * value;
                            break;
                        case RepeatTask t:
                            t.Time = t.Duration * value;
                            break;
                    }
                }
            }
            public void Close()
            {
                // Only sets the flag. The next OnUpdate removes the task without ticking it, so
                // OnTimeSUp does not fire afterwards.
                task.IsFinish = true;
            }
        }
    }

    /// <summary>
    /// Value identifier of a task, with equality and hash based on Id alone. default(TaskId) has Id
    /// 0 and is therefore Invalid, since issued ids start at 1.
    /// </summary>
    public struct TaskId : IEquatable<TaskId>
    {
        public int Id;

        public bool Invalid => Id <= 0;
        public bool Valid => Id > 0;

        public bool Equals(TaskId other)
        {
            return Id == other.Id;
        }

        public override bool Equals(object obj)
        {
            return obj is TaskId other && Equals(other);
        }

        public override int GetHashCode()
        {
            return Id;
        }
        
        public ITaskHandle CreateHandle()
        {
            // Returns null under the same conditions as CreateTaskHandle, so it works only while
            // the task is still pending.
            return TaskModule.Instance.CreateTaskHandle(this);
        }
    }
}
