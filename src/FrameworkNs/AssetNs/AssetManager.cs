/*
 * Holds one Resources-backed loader for the whole manager. Synchronous loads, unloads and the
 * creation of asynchronous load handles are all forwarded to it.
 */
namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// The framework's asset access; assets come from the Resources folders.
    /// </summary>
    public class AssetManager
    {
        /// <summary>
        /// A single instance is created with the manager, so every caller of this property shares
        /// it.
        /// </summary>
        public IAssetLoader AssetLoader { get; } = new ResourcesAssetLoader();

        public T LoadAsset<T>(string path) where T : UnityEngine.Object
        {
            return AssetLoader.LoadAsset<T>(path);
        }

        public AssetLoadHandle<T> LoadAssetAsync<T>(string path) where T : UnityEngine.Object
        {
            return new AssetLoadHandle<T>(AssetLoader, path);
        }

        public void UnloadAsset(UnityEngine.Object asset)
        {
            AssetLoader.UnloadAsset(asset);
        }
    }
}
