/*
 * Adapts a delegate to ISequencedTask: Start hands the completion callback to the delegate, which
 * must call it when done, and a null delegate means onCompleted is never called.
 */
using System;
using FrameworkNs.SequencedTaskNs;

namespace ProjectSchoolNs.TaskSequenceNs
{
    public class DefaultSequencedTask : ISequencedTask
    {
        private Action<Action> callback;

        public DefaultSequencedTask(Action<Action> callback)
        {
            this.callback = callback;
        }

        public void Start(Action onCompleted)
        {
            callback?.Invoke(onCompleted);
        }
    }
}
