/*
 * Defines the building-style table config asset and small helpers that turn a stored building ID
 * into a style asset. Both selecter structs hold only an ID. They resolve it through
 * BuildingSubModule each time the property is read: the V2 variant rebuilds the style dictionary
 * first, and the other reads the dictionary as it stands. The table groups styles into
 * BuildingStyleGroup entries, each with four furniture ID groups picked by level.
 * GetStyleOfCurrentGroup maps a style to its counterpart in the current game mode's style group
 * through its subID.
 */
using System;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// Layout 将调用这个供选择
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false)]
    public class BuildingStyleSelecterAttribute : Attribute
    {
    }

    [CreateAssetMenu(menuName = "DataTable/MapData/BuildingStyleTable")]
    public class BuildingStyleTable : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public static BuildingStyleTable globalConfig => ResourcesLoader.buildingStyleTable;

        public I18nText ordinaryBuildingName;
        [Multiline]
        public I18nText ordinaryBuildingDescription;
        [FMODUnity.EventRef]
        public string buildingSiteAudio;
        public BuildingStyleGroup[] styleGroups;

        /// <summary>
        /// 获得同等级的风格，比如复古风格，不改变套用的家具价格的风格
        /// </summary>
        public BuildingStyleV2 GetStyleOfCurrentGroup(int styleID)
        {
            // If the ID lookup yields null, that null is returned unchanged. Otherwise
            // buildingStyle is passed as the out argument, so the result is whatever the subID
            // lookup writes, not the style found by ID.
            var buildingStyle = BuildingSubModule.GetBuildingStyleById(styleID);
            if (buildingStyle != null) {
                var subID = buildingStyle.subID;
                FrameworkNs.UtilitiesNs.CollectionUtility.TryGetValue(FrameworkNs.Module<ProjectSchoolNs.GameModeModule>.Instance.buildingStyleGroup.styles, subID, out
                    buildingStyle);
            }
            return buildingStyle;
        }
    }

    public struct BuildingStyleSelecter
    {
        public int buildingId;

        public BuildingStyleV2 style
        {
            // Negative IDs give null. Besides the key check, the stored entry itself must evaluate
            // to true.
            get
            {
                // Checks ContainsKey before indexing styleDic, as V2 does.
                if (buildingId >= 0)
                    if (BuildingSubModule.styleDic.ContainsKey(buildingId) && BuildingSubModule.styleDic[buildingId])
                        return BuildingSubModule.GetBuildingStyleById(buildingId);
                return null;
            }
        } 
    }

    [Serializable]
    public struct BuildingStyleSelecterV2
    {
        public int buildingId;

        public BuildingStyleV2 style
        {
            get
            {
                // Rebuilds the dictionary on every read, so this variant does not depend on it
                // having been filled beforehand.
                BuildingSubModule.BuildStyleDic();
                if (buildingId >= 0)
                    if (BuildingSubModule.styleDic.ContainsKey(buildingId))
                        return BuildingSubModule.GetBuildingStyleById(buildingId);
                return null;
            }
        } 
    }

    [Serializable]
    [I18nText]
    public class BuildingStyleGroup
    {
        public BuildingStyleGroupEnum type;

        public I18nText nameI18n;
        public BuildingStyleV2[] styles;
            
        public FurnitureIdGroup T0;
        public FurnitureIdGroup T1;
        public FurnitureIdGroup T2;
        public FurnitureIdGroup T3;

        /// <summary>
        /// Levels 0 to 3 map to T0 to T3. Any other level, such as -1 or 4, falls back to T0.
        /// </summary>
        public FurnitureIdGroup GetFurnitrueGroupByLevel(int level)
        {
            switch (level)
            {
                case 0:
                    return T0;
                case 1:
                    return T1; 
                case 2:
                    return T2;
                case 3:
                    return T3;
                default:
                    return T0;
            }
        }
    }
}
