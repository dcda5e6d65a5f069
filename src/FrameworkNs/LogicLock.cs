using System;
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// An ILogicLock that tells when it turns locked or unlocked. A locker counts once however
    /// often it locks.
    /// </summary>
    public class LogicLock : ILogicLock
    {
        private readonly HashSet<object> lockers = new HashSet<object>();

        public bool IsLocked => lockers.Count > 0;

        /// <summary>
        /// Called with the new state when the lock turns locked or unlocked.
        /// </summary>
        public event Action<bool> LockStateChanged;

        public void Lock(object locker)
        {
            if (locker != null && lockers.Add(locker) && lockers.Count == 1)
            {
                LockStateChanged?.Invoke(true);
            }
        }

        public void Unlock(object locker)
        {
            if (locker != null && lockers.Remove(locker) && lockers.Count == 0)
            {
                LockStateChanged?.Invoke(false);
            }
        }

        /// <summary>
        /// Releases every locker.
        /// </summary>
        public void ResetLock()
        {
            if (lockers.Count == 0)
            {
                return;
            }
            lockers.Clear();
            LockStateChanged?.Invoke(false);
        }
    }
}
