using UnityEngine;

namespace FrameworkNs.UtilitiesNs
{
    public static class MonoProxyUtil
    {
        /// <summary>
        /// A new proxy on its own object, named after the owner, kept across scene loads.
        /// </summary>
        public static void Create(object owner, out MonoProxy proxy)
        {
            var gameObject = new GameObject($"[MonoProxy] {owner?.GetType().Name}");
            Object.DontDestroyOnLoad(gameObject);
            proxy = gameObject.AddComponent<MonoProxy>();
        }

        /// <summary>
        /// Creates the proxy only when there is none yet.
        /// </summary>
        public static void Create<TOwner>(TOwner owner, ref MonoProxy proxy)
        {
            if (proxy == null)
            {
                Create(owner, out proxy);
            }
        }

        public static void Destroy(ref MonoProxy proxy)
        {
            if (proxy != null)
            {
                Object.Destroy(proxy.gameObject);
            }
            proxy = null;
        }
    }
}
