/*
 * Holds the furniture settings in a ScriptableObject asset created from the DataTable menu. It
 * covers transparent materials, furniture asset entries, the prefabs for building pieces, material
 * templates, type code lists, special configs and the quality price curve. FurnitureConfigItem
 * exposes its Id and AssetPath through the asset virtual reference interfaces, and
 * FurnitureTypeSelectorAttribute is an empty marker placed on the type code fields.
 */
using FrameworkNs;
using FrameworkNs.AssetNs;
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.WorldNs.MapNs;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/FurnitureSubModuleConfig", fileName = "FurnitureSubModuleConfig")]
	public class FurnitureSubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public Material FurnitureTransparentMat;
        public Material FurnitureDefaultTransparentMat;
        public List<FurnitureConfigItem> FurnitureConfigItems = new();
        public List<FurnitureTypeConfigItem> FurnitureTypeConfigItems = new();

        public GameObject ground1x1;
        public GameObject slot1x1;
        public GameObject wall1x1;
        public GameObject wallPaper1x1;
        public GameObject wallPaper1x1Corner;
        public GameObject[] walls;
        public GameObject[] wallPapers;

        public Material materialTemplete;
        public Material materialTranslucentTemplete;
        [FurnitureTypeSelector] public int[] nonObstacles;

        public List<SpecialFurnitureConfig> SpecialFurnitureConfigs = new();
        public SpecialBuildableEntryConfig[] buildableEntryConfigs;
        //专属的设施类型代码
        [FurnitureTypeSelector] public List<int> ComfortFurnitureTypes = new List<int>();

        /// <summary>
        /// PlaceableBase.GetSellPrice evaluates this curve at an instance's quality and multiplies
        /// the result by the buy price.
        /// </summary>
        public AnimationCurve priceByQualityCurve;
        public List<FurnitureIdGroup> FurnitureCollectBoxConfigs = new();
    }

    [Serializable]
    public struct FurnitureConfigItem : IAssetVirtualReference<long>
    {
        public long Id;
        public string AssetPath;
        public bool ModTemplate;

        /// <summary>
        /// These are explicit interface implementations, so they can be reached only through the
        /// interfaces, as the virtual path and the key.
        /// </summary>
        string IAssetVirtualReference.VirtualPath => AssetPath;
        long IAssetVirtualReference<long>.Key => Id;
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Parameter)]
    public class FurnitureTypeSelectorAttribute : Attribute
    {
    }
}
