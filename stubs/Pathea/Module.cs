// Stand-in for the Pathea framework's Module<T>: the live instance of a game module, read from the module type's own static Instance.
using System.Reflection;

namespace Pathea
{
    public static class Module<T> where T : class
    {
        public static T Instance => (T)typeof(T).GetProperty("Instance", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy)?.GetValue(null);
    }
}
