/*
 * Mod asset that holds only basic metadata; its nested Creator keeps nothing but an asset type
 * string and saves nothing.
 */
using ModFrameworkNs.Publish;

namespace ProjectSchoolNs.UINs.ModNs
{
    /// <summary>
    /// 用于存储空白mod资源的bytes文件信息。
    /// </summary>
    public class EmptyModAsset : ModAssetBase<ModAssetBasicMetadata>
    {
        public class Creator : ModAssetCreatorTM<EmptyModAsset>
        {
            public string Type;
            public override string AssetType => Type;

            protected override void OnReset()
            {
                // The type is copied from the current asset, and Type is left null when there is
                // no asset.
                Type = modAsset?.AssetType;
            }

            protected override void OnSave()
            {
                // Do nothing
            }

            /// <summary>
            /// Cloning is turned off, so the empty OnClone has no work to do.
            /// </summary>
            protected override bool SupportClone => false;

            protected override void OnClone()
            {}
        }
    }
}
