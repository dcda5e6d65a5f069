using System;
using System.Collections.Generic;

namespace FrameworkNs
{
    /// <summary>
    /// The life cycle that the module manager drives: create, load, start, stop, unload, dispose.
    /// Each step runs the module first and then its sub-modules; the closing steps run the
    /// sub-modules first, in reverse order.
    /// </summary>
    public abstract class ModuleBase
    {
        protected virtual IReadOnlyList<ISubModule> readOnlySubModules => null;

        /// <summary>
        /// The module and its sub-modules, for the manager's per-frame and archive calls.
        /// </summary>
        internal IEnumerable<object> SelfAndSubModules()
        {
            yield return this;
            var subModules = readOnlySubModules;
            if (subModules == null)
            {
                yield break;
            }
            for (int i = 0; i < subModules.Count; i++)
            {
                yield return subModules[i];
            }
        }

        public T GetConfig<T>()
        {
            return Framework.ConfigMgr.GetConfig<T>();
        }

        internal abstract void SetInstance(bool set);

        /// <summary>
        /// Destroys an engine object at once (a module is no behaviour of its own).
        /// </summary>
        protected static void DestroyImmediate(UnityEngine.Object obj, bool allowDestroyingAssets = false)
        {
            UnityEngine.Object.DestroyImmediate(obj, allowDestroyingAssets);
        }

        internal void Create()
        {
            OnCreate();
        }

        internal void Load()
        {
            OnLoad();
            ForEachSubModule(false, s => s.Load());
        }

        internal void Start()
        {
            OnStart();
            ForEachSubModule(false, s => s.Start());
        }

        internal void Stop()
        {
            ForEachSubModule(true, s => s.Stop());
            OnStop();
        }

        internal void Unload()
        {
            ForEachSubModule(true, s => s.Unload());
            OnUnload();
        }

        internal void Dispose()
        {
            ForEachSubModule(true, s => s.Dispose());
            OnDispose();
        }

        private void ForEachSubModule(bool reverse, Action<ISubModule> action)
        {
            var subModules = readOnlySubModules;
            if (subModules == null)
            {
                return;
            }
            for (int i = 0; i < subModules.Count; i++)
            {
                var subModule = subModules[reverse ? subModules.Count - 1 - i : i];
                try
                {
                    action(subModule);
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                }
            }
        }

        protected virtual void OnCreate()
        {
        }

        protected virtual void OnLoad()
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnUnload()
        {
        }

        protected virtual void OnDispose()
        {
        }
    }
}
