using System;

namespace FrameworkNs
{
    /// <summary>
    /// One lazily built instance per type, made with its parameterless constructor on the first
    /// access to Instance.
    /// </summary>
    public class Singleton<T> where T : class
    {
        private static T instance;

        public static bool HasInstance => instance != null;

        public static T Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = (T)Activator.CreateInstance(typeof(T), true);
                    (instance as Singleton<T>)?.OnCreateInstance();
                }
                return instance;
            }
        }

        protected virtual void OnCreateInstance()
        {
        }

        // The engine object calls a singleton makes, as a behaviour would make them.
        protected static TObject Instantiate<TObject>(TObject original) where TObject : UnityEngine.Object
        {
            return UnityEngine.Object.Instantiate(original);
        }

        protected static void DestroyImmediate(UnityEngine.Object obj, bool allowDestroyingAssets = false)
        {
            UnityEngine.Object.DestroyImmediate(obj, allowDestroyingAssets);
        }

        protected static void DontDestroyOnLoad(UnityEngine.Object target)
        {
            UnityEngine.Object.DontDestroyOnLoad(target);
        }
    }
}
