/*
 * Keeps a list of callbacks that return bool and hands the list to a FrameSpreadUpdater, built
 * once the singleton instance is created, with Invoke as the handler for each item. A callback
 * that returns true is removed after it runs, and one that returns false stays in the list for a
 * later pass. Add, Remove and Clear edit the same list the updater was given, so every change
 * reaches it.
 */
namespace ProjectSchoolNs.UtilitiesNs
{
    using System;
    using System.Collections.Generic;
    using FrameworkNs;
    using FrameworkNs.UtilitiesNs;

    public class FrameSpreadInvokeManager : SingletonMonoBehaviour<FrameSpreadInvokeManager>
    {
        /// <summary>
        /// Shared by reference with the updater; Add allows duplicates, and Remove drops only the
        /// first match.
        /// </summary>
        private List<Func<bool>> callbacks = new List<Func<bool>>();
        private FrameSpreadUpdater<Func<bool>> frameSpreadUpdater;

        protected override void OnCreateInstance()
        {
            base.OnCreateInstance();

            // Needs the callbacks list to exist first, and the updater is only usable after
            // OnCreateInstance has run.
            this.frameSpreadUpdater = new FrameSpreadUpdater<Func<bool>>(callbacks, Invoke)
            {
                UpdateInterval = 0.5f,
                UpdateDuration = 0.0005f
            };
        }

        public void Add(Func<bool> action)
        {
            if (action == null)
            {
                return;
            }

            callbacks.Add(action);
        }

        public void Remove(Func<bool> action)
        {
            if (action == null)
            {
                return;
            }

            callbacks.Remove(action);
        }

        public void Clear()
        {
            callbacks.Clear();
        }

        private void Update()
        {
            // Passes 0 as the elapsed time on every frame.
            frameSpreadUpdater.Update(0);
        }

        /// <summary>
        /// Runs one callback; a true result marks it as finished and takes it out of the list.
        /// </summary>
        private void Invoke(float dt, Func<bool> action)
        {
            if (action())
            {
                callbacks.Remove(action);
            }
        }
    }
}
