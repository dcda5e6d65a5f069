using UnityEngine;

namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// Loads assets from the Resources folders.
    /// </summary>
    public class ResourcesAssetLoader : IAssetLoader
    {
        public T LoadAsset<T>(string path) where T : Object
        {
            return string.IsNullOrEmpty(path) ? null : Resources.Load<T>(path);
        }

        public void UnloadAsset(Object asset)
        {
            // Only assets that are not GameObjects or components can be unloaded one by one.
            if (asset != null && !(asset is GameObject) && !(asset is Component))
            {
                Resources.UnloadAsset(asset);
            }
        }
    }
}
