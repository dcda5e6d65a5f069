/*
 * Holds the tag and buff tables. GenTagItems are the entries for random tag generation, each with
 * a probability curve and a tag id. TagAssets and BuffAssets are the asset references that
 * TagAndBuffModule loads from. Each AssetReference can be looked up by its Id or by its Name, and
 * it locates its asset by Path.
 */
using System;
using ProjectSchoolNs.TagBuffNs;
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.TagBuffNs
{
    [CreateAssetMenu(fileName = "TagAndBuffConfig", menuName = "DataTable/Character/TagAndBuffConfig")]
    public class TagAndBuffConfig : ScriptableObject,IConfig,IBeforeBuildConfig
    {
        [Serializable]
        public struct GenTagItem
        {
            public AnimationCurve Probability;
            [TagSelecter] public long Id;
            
            //备用名字，遇到策划把id写错了或者把tag资源误删了可以临时借用
            public string BackupName;
        }

        [Serializable]
        public struct AssetReference : IAssetVirtualReference<long>,IAssetVirtualReference<string>
        {
            public long Id;
            public string Name;
            public string Path;

            string IAssetVirtualReference.VirtualPath => Path;
            long IAssetVirtualReference<long>.Key => Id;
            string IAssetVirtualReference<string>.Key => Name;
        }
        
        public GenTagItem[] GenTagItems;
        public AssetReference[] TagAssets;
        public AssetReference[] BuffAssets;
    }


}
