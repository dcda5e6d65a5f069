/*
 * Keeps the dynamic icon mod asset dictionary in step with the DynamicAssetManager: adding an
 * asset registers its icon paths under its icon type, and removing it unregisters the same paths.
 */
using UnityEngine;
using FrameworkNs;
using ModFrameworkNs;
using ModFrameworkNs.Publish;
using ProjectSchoolModNs.Publish;
using ProjectSchoolNs.DynamicAssetNs;
using ProjectSchoolNs.UtilitiesNs;

namespace ProjectSchoolNs.ModNs
{
    internal class TextureContext : M_ITextureContext
    {
        public readonly ModAssetDict<DynamicIconModAsset> DynamicIconModAssets = new ModAssetDict<DynamicIconModAsset>();
        
        IModAssetDict M_ITextureContext.DynamicIconModAssets => DynamicIconModAssets;

        public TextureContext()
        {
            // Add and remove use the same icon type and paths, so each removal undoes its matching
            // add.
            DynamicIconModAssets.OnAdded += (_, asset) =>
            {
                Singleton<DynamicAssetManager>.Instance.RegisterPaths(asset.GenericMetadata.IconType, asset.IconPaths);
            };
            DynamicIconModAssets.OnRemoved += (_, asset) =>
            {
                Singleton<DynamicAssetManager>.Instance.UnregisterPaths(asset.GenericMetadata.IconType, asset.IconPaths);
            };
        }
    }
}
