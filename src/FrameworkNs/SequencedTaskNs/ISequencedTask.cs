using System;

namespace FrameworkNs.SequencedTaskNs
{
    /// <summary>
    /// A step of a sequence; it calls onCompleted when it is done, which starts the next step.
    /// </summary>
    public interface ISequencedTask
    {
        void Start(Action onCompleted);
    }
}
