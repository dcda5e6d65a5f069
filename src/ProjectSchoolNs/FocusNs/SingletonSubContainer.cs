/*
 * Holds one current handler object per layer in a shared static array, plus a lock that owners can
 * take. OnCurrentHandlerChanged is raised with the layer index when a slot changes, or with -1
 * when the locked state flips. Callers query with IsHandler or IsEmptyOrEquals, claim a layer with
 * Set and release it with Unset.
 */
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using System;

namespace ProjectSchoolNs.FocusNs
{
    public static class SingletonSubContainer
    {
        /// <summary>
        /// Layers index straight into this array, so a layer outside 0 to 7 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static object[] currentHandlers = new object[8];

        private static LogicLock logicLock = new LogicLock();

        public static event Action<int> OnCurrentHandlerChanged;

        public static bool HasHander(int layer)
        {
            return currentHandlers[layer].IsNotNull();
        }

        public static bool IsHandler(int layer, object handler)
        {
            return currentHandlers[layer].IsNotNull() && handler == currentHandlers[layer];
        }

        public static bool IsEmptyOrEquals(int layer, object handler)
        {
            // While logicLock reports locked, this returns false for every handler, even the one
            // currently stored.
            return !logicLock.IsLocked && (currentHandlers[layer].IsNull() || handler == currentHandlers[layer]);
        }

        public static void Unset(int layer)
        {
            if (currentHandlers[layer] == null)
            {
                return;
            }
            currentHandlers[layer] = null;
            OnCurrentHandlerChanged?.Invoke(layer);
        }

        public static void SetLocker(object locker)
        {
            bool preIsLocked = logicLock.IsLocked;
            logicLock.Lock(locker);
            // Example: if the lock was already locked before this Lock call and stays locked,
            // listeners hear nothing.
            if (logicLock.IsLocked == preIsLocked)
            {
                return;
            }
            OnCurrentHandlerChanged?.Invoke(-1);
        }

        public static void UnsetLocker(object locker)
        {
            bool preIsLocked = logicLock.IsLocked;
            logicLock.Unlock(locker);
            if (logicLock.IsLocked == preIsLocked)
            {
                return;
            }
            OnCurrentHandlerChanged?.Invoke(-1);
        }

        public static void Unset(int layer, object handler)
        {
            // Only the handler currently stored can clear its layer; any other caller is ignored.
            if (handler != currentHandlers[layer])
            {
                return;
            }
            currentHandlers[layer] = null;
            OnCurrentHandlerChanged?.Invoke(layer);
        }

        public static void Set(int layer, object handler)
        {
            if (handler == currentHandlers[layer])
            {
                return;
            }
            currentHandlers[layer] = handler;
            OnCurrentHandlerChanged?.Invoke(layer);
        }

    }
}
