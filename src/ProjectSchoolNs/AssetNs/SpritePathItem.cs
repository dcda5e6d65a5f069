/*
 * Serializable pair mapping a sprite name, used as the reference key, to the asset path used as
 * its virtual path.
 */
using FrameworkNs.AssetNs;
using UnityEngine;

namespace ProjectSchoolNs.AssetNs
{
    [System.Serializable]
    public struct SpritePathItem : IAssetVirtualReference<string>
    {
        public string Name;
        public string AssetPath;
        
        string IAssetVirtualReference.VirtualPath => AssetPath;

        string IAssetVirtualReference<string>.Key => Name;
    }
}
