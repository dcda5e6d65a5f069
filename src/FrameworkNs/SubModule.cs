namespace FrameworkNs
{
    /// <summary>
    /// A sub-module owned by a module of type TOwner; the owner's SubModuleCollection drives it.
    /// </summary>
    public abstract class SubModule<TOwner> : ISubModule where TOwner : class
    {
        public TOwner Owner { get; private set; }

        internal void SetOwner(TOwner owner)
        {
            Owner = owner;
        }

        public T GetConfig<T>()
        {
            return Framework.ConfigMgr.GetConfig<T>();
        }

        /// <summary>
        /// Destroys an engine object at once (a sub-module is no behaviour of its own).
        /// </summary>
        protected static void DestroyImmediate(UnityEngine.Object obj, bool allowDestroyingAssets = false)
        {
            UnityEngine.Object.DestroyImmediate(obj, allowDestroyingAssets);
        }

        void ISubModule.Create() => OnCreate();
        void ISubModule.Load() => OnLoad();
        void ISubModule.Start() => OnStart();
        void ISubModule.Stop() => OnStop();
        void ISubModule.Unload() => OnUnload();
        void ISubModule.Dispose() => OnDispose();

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
