/*
 * Mod asset type with basic metadata only, identified by the type string "L10n".
 */
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.ModNs
{
    public sealed class LocalizationModAsset : ModAssetBase<ModAssetBasicMetadata> 
    {
        public const string TypeString = "L10n";
    }
}
