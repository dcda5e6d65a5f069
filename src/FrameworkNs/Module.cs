namespace FrameworkNs
{
    /// <summary>
    /// A game module of type T. The module manager builds it when a module scene that needs it
    /// loads; Instance is the live module, or null while none is loaded.
    /// </summary>
    public abstract class Module<T> : ModuleBase where T : Module<T>
    {
        public static T Instance { get; private set; }

        internal override void SetInstance(bool set)
        {
            if (set)
            {
                Instance = (T)this;
            }
            else if (ReferenceEquals(Instance, this))
            {
                Instance = null;
            }
        }
    }
}
