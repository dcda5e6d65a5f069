/*
 * Loads a fixed set of config assets from Unity Resources once and keeps them in static properties
 * and in configDict, each stored under its own type. The static constructor does all the loading
 * the first time any static member is touched, so that first access bears the cost.
 */
using System.Collections;
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using Zennerix.Map.Object;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix
{
    public class ResourcesLoader
    {
        /// <summary>
        /// Filled in the static constructor with one entry per property below. Resources.Load gives
        /// null for a missing asset, and that null is stored as well.
        /// </summary>
        public static Dictionary<System.Type,IConfig> configDict;
        public static BuildingStyleTable buildingStyleTable { get; }

        public static SchoolLoopConfig schoolLoopConfig { get; }
        public static CharacterConfigSO characterConfig { get; }
        public static ProjectSchoolNs.GameItemAnimationConfig gameItemAnimationConfig { get; }
        public static ConditionConfig conditionConfig{ get; }
        public static SceneIconConfig sceneIconConfig{ get; }
        public static GeoGroupCollection geoGroupCollection{ get; }
        /// <summary>
        /// Get-only static properties can be assigned only here. Every key is a different type, so
        /// Add cannot hit a duplicate.
        /// </summary>
        static ResourcesLoader()
        {
            Debug.Log("loadAsset");
            buildingStyleTable = Resources.Load< BuildingStyleTable > ("DataTable/BuildingStyle/BuildingStyleTable");
            schoolLoopConfig = Resources.Load<SchoolLoopConfig>("DataTable/SchoolLoopConfig");
            characterConfig = Resources.Load<CharacterConfigSO>("Character/CharacterConfig");
            conditionConfig = Resources.Load<ConditionConfig>("DataTable/ConditionConfig");
            sceneIconConfig=Resources.Load<SceneIconConfig>("DataTable/SceneIconConfig");
            geoGroupCollection=Resources.Load<GeoGroupCollection>("GeoPart/GeoGroupCollection");
            gameItemAnimationConfig = Resources.Load<ProjectSchoolNs.GameItemAnimationConfig>("GameItem/GameItemAnimationConfig");
            configDict= new Dictionary<System.Type, IConfig>();
            configDict.Add(typeof(BuildingStyleTable),buildingStyleTable);
            configDict.Add(typeof(SchoolLoopConfig),schoolLoopConfig);
            configDict.Add(typeof(CharacterConfigSO),characterConfig);
            configDict.Add(typeof(ConditionConfig),conditionConfig);
            configDict.Add(typeof(SceneIconConfig),sceneIconConfig);
            configDict.Add(typeof(GeoGroupCollection),geoGroupCollection);
            configDict.Add(typeof(ProjectSchoolNs.GameItemAnimationConfig),gameItemAnimationConfig);
        }

        /// <summary>
        /// Completes on its first step; loading has already happened in the static constructor.
        /// </summary>
        public static IEnumerator InitAsync()
        {
            yield break;
        }
      
    };

    public class SpriteBlock
    {
        public string Key;
    }
}
