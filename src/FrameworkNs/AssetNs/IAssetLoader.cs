namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// Loads assets by path.
    /// </summary>
    public interface IAssetLoader
    {
        T LoadAsset<T>(string path) where T : UnityEngine.Object;

        void UnloadAsset(UnityEngine.Object asset);
    }
}
