/*
 * Singleton manager that forwards registration, playback and reset to one SequencedTaskActuator.
 * It needs no setup, so InitAsync finishes at once and Dispose does nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.SequencedTaskNs;

namespace ProjectSchoolNs.TaskSequenceNs
{
    public class TaskSequenceManager : Singleton<TaskSequenceManager>, IManager
    {
        /// <summary>
        /// Created with the manager and kept for its lifetime; Reset is forwarded to the actuator
        /// rather than replacing it.
        /// </summary>
        SequencedTaskActuator sequencedTaskActuator = new SequencedTaskActuator();

        public void Register(ISequencedTask sequencedTask)
        {
            sequencedTaskActuator.Register(sequencedTask);
        }

        public void Play(Action completed)
        {
            sequencedTaskActuator.Play(completed);
        }

        public void Reset()
        {
            sequencedTaskActuator.Reset();
        }

        IEnumerator IManager.InitAsync()
        {
            yield break;
        }

        void IManager.Dispose()
        {
            
        }
    }
}
