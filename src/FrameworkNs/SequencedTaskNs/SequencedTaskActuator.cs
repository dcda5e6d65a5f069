using System;
using System.Collections.Generic;

namespace FrameworkNs.SequencedTaskNs
{
    /// <summary>
    /// Runs the registered tasks one after another, in registration order, then calls the
    /// completed action. Reset drops the tasks and stops a run in progress: a task finishing
    /// after it starts nothing more.
    /// </summary>
    public class SequencedTaskActuator
    {
        private readonly List<ISequencedTask> tasks = new List<ISequencedTask>();
        private int runId;

        public void Register(ISequencedTask task)
        {
            if (task != null)
            {
                tasks.Add(task);
            }
        }

        public void Play(Action completed)
        {
            int id = ++runId;
            var toRun = tasks.ToArray();
            int index = 0;

            void Next()
            {
                if (id != runId)
                {
                    return;
                }
                if (index >= toRun.Length)
                {
                    completed?.Invoke();
                    return;
                }
                bool done = false;
                toRun[index++].Start(() =>
                {
                    if (done)
                    {
                        return;
                    }
                    done = true;
                    Next();
                });
            }

            Next();
        }

        public void Reset()
        {
            tasks.Clear();
            runId++;
        }
    }
}
