/*
 * Supplies TriLib loader options for model loading. They are built lazily on first use and shared
 * by every instance through a static field.
 */
using TriLibCore;
using UnityEngine;

namespace ProjectSchoolNs.ModNs.ModelNs
{
    public class DefaultModelLoader : ModelLoader
    {
        private static AssetLoaderOptions assetLoaderOptions;

        protected override AssetLoaderOptions GetAssetLoaderOptions()
        {
            if (assetLoaderOptions == null)
            {
                assetLoaderOptions = AssetLoader.CreateDefaultLoaderOptions(false, true);
                // Materials are not imported, and no asset unloader is added to loaded models.
                assetLoaderOptions.ImportMaterials = false;
                assetLoaderOptions.AddAssetUnloader = false;
            }
            return assetLoaderOptions;
        }
    }
}
