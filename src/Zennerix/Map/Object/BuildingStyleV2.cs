/*
 * A building style asset. It holds identity and localized text, the ground IDs it lays, tiled
 * geometry parts, build and scoring numbers, and durability. Prices, the inside wall and
 * earthquake defence are not stored. They are computed on each read from module singletons, so
 * those modules must exist when these properties are used.
 */
using System.Collections.Generic;
using ProjectSchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.DisasterNs;
using ProjectSchoolNs.GPUInstanceNs;
using UnityEngine;
using Sirenix.OdinInspector;
using ProjectSchoolNs.WorldNs.WallNs;
using UnityEngine.Serialization;

namespace Zennerix.Map.Object
{
    [CreateAssetMenu(menuName = "DataTable/MapData/BuildingStyle")]
    public class BuildingStyleV2 : SerializedScriptableObject
    {
        public int ID;

        public I18nText StyleNameI18n;
        [Multiline] public I18nText StyleCommentsI18n;
        public Sprite icon;

        public int subID;

        public int groundID;

        public int CellingGroundID;

        public int remainsGroundID; //leave a ground when eliminated

        [System.NonSerialized]
        public I_GameContentSources sources;

        /// <summary>
        /// Not exposed directly. Callers get it through GetBuyPrice, which scales and floors it.
        /// </summary>
        [SerializeField] private int buyPrice;

        public Furniture BuildingStaging; //蓝图提供者

        public GEOPartSelecter[] topTiled;
        public GEOPartSelecter[] middleTiled;
        public GEOPartSelecter[] GroundTiled;

        public int insideWallId;

        public float BuildSpeed = 0.01f;

        public int ScoreProvided = 1;

        public float purpleStar = 1;

        public int structuralStrength;

        //durability of the building
        public float MaxHp;


        public int size = 1;
        

        /// <summary>
        /// Defaults to half a cell on x and z.
        /// </summary>
        public Vector3 offset = new Vector3(0.5f, 0, 0.5f);
#pragma warning disable 0618
        [System.Obsolete]
        [HideInInspector]
        public Dictionary<Vector2Int, List<Mesh>> Parts;

        public Transform wallRoot;

        public GeoGroupConfig geoConfig;

        [System.Obsolete]
        public Mesh GetPart(Vector2Int pos)
        {
            // Returns only the first mesh stored at pos, or null when pos has no entry.
            if (!Parts.ContainsKey(pos)) return null;
            else return Parts[pos][0];
        }
#pragma warning restore 0618

        /// <summary>
        /// The null-conditional on the module instance makes this null when no MapModule instance
        /// exists, instead of throwing.
        /// </summary>
        private Wall insideWall => FrameworkNs.Module<ProjectSchoolNs.WorldNs.MapModule>.Instance?.WallSubModule.GetWall(insideWallId);

        /// <summary>
        /// The base price is multiplied by BuyValueFactor, the delta is added, the result is
        /// truncated, and it is floored at 10. For example, 100 × 1.5 − 20 gives 130, while 10 ×
        /// 0.5 + 0 gives 5, which is raised to 10.
        /// </summary>
        public int GetBuyPrice => Mathf.Max(10, (int)(buyPrice * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset.BuyValueFactor + FrameworkNs.Module<MapModule>.Instance.BuildingSubModule.deltaPriceProperty.Value));

        /// <summary>
        /// Truncated with no floor of its own, so a buy price of 10 with a factor of 0.5 sells for
        /// 5.
        /// </summary>
        public int GetSellPrice => (int) (GetBuyPrice * FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset.SellingLossFactor);
        
        public bool isOutdoor;
        /// <summary>
        /// structuralStrength is used as an index into the config array, so it must lie within that
        /// array's bounds.
        /// </summary>
        public float earthquakeDefence => FrameworkNs.Module<DisasterModule>.Instance.EarthquakeModule.Config.buildingEarthquakeDefence[structuralStrength];

        #region  Multilingual settings
        [PostI18nText]
        public string GetStyleName() {return StyleNameI18n.GetText();}
        [PostI18nText]
        public string GetStyleComments() {return StyleCommentsI18n.GetText();}


        #endregion
    }
}
