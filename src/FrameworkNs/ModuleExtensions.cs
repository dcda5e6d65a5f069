namespace FrameworkNs
{
    public static class ModuleExtensions
    {
        /// <summary>
        /// Another loaded module, reached from a module: the live module of type T, or null.
        /// </summary>
        public static T Module<T>(this ModuleBase module) where T : Module<T>
        {
            return FrameworkNs.Module<T>.Instance;
        }
    }
}
