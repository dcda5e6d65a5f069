/*
 * Calls every registered IUpdatable and then every update callback once per Update, passing the
 * frame's delta time. Objects are kept without duplicates and null is ignored. Callbacks may be
 * added more than once, and Remove drops only one occurrence. Each call is guarded, so an
 * exception is logged and the rest still run.
 */
using System;
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// Updates registered objects and callbacks once a frame, outside of any module.
    /// </summary>
    public class UpdatableManager : Singleton<UpdatableManager>
    {
        private readonly List<IUpdatable> updatables = new List<IUpdatable>();
        private readonly List<Action<float>> callbacks = new List<Action<float>>();
        private readonly List<IUpdatable> updatableBuffer = new List<IUpdatable>();
        private readonly List<Action<float>> callbackBuffer = new List<Action<float>>();

        /// <summary>
        /// Reads FrameworkBehaviour.Instance for its side effect when the singleton is created; the
        /// value itself is discarded.
        /// </summary>
        protected override void OnCreateInstance()
        {
            _ = FrameworkBehaviour.Instance;
        }

        public void Register(IUpdatable updatable)
        {
            if (updatable != null && !updatables.Contains(updatable))
            {
                updatables.Add(updatable);
            }
        }

        public void Unregister(IUpdatable updatable)
        {
            updatables.Remove(updatable);
        }

        public void AddUpdateCallback(Action<float> callback)
        {
            if (callback != null)
            {
                callbacks.Add(callback);
            }
        }

        public void RemoveUpdateCallback(Action<float> callback)
        {
            callbacks.Remove(callback);
        }

        /// <summary>
        /// Works on copies, so objects may register or unregister during their update.
        /// </summary>
        public void Update(float dt)
        {
            // The copy is taken first, so an object unregistered during this pass is still updated
            // if it comes later in the copy, and an object registered now first runs on the next
            // call.
            updatableBuffer.Clear();
            updatableBuffer.AddRange(updatables);
            foreach (var updatable in updatableBuffer)
            {
                try
                {
                    updatable.OnUpdate(dt);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
            callbackBuffer.Clear();
            callbackBuffer.AddRange(callbacks);
            foreach (var callback in callbackBuffer)
            {
                try
                {
                    callback(dt);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }
    }
}
