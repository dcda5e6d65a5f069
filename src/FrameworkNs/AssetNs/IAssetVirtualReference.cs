namespace FrameworkNs.AssetNs
{
    /// <summary>
    /// A reference to an asset by the path it is loaded from.
    /// </summary>
    public interface IAssetVirtualReference
    {
        string VirtualPath { get; }
    }

    /// <summary>
    /// An asset reference that also carries the key the asset is looked up by.
    /// </summary>
    public interface IAssetVirtualReference<out TKey> : IAssetVirtualReference
    {
        TKey Key { get; }
    }
}
