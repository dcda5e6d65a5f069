/*
 * Holds the ground configuration asset: texture arrays and the list of Ground definitions, plus
 * the Ground record type itself. GlobalTable loads the asset from Resources on first access and
 * caches it in a static field. GetGround treats its ID argument as a position in groundList. Each
 * Ground pairs localized text, price and cleaning cost with the generation rule and sprite
 * coordinates used when tiles are drawn.
 */
using System.Collections.Generic;
using FrameworkNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs;
using UnityEngine;

namespace Zennerix.Map.Object
{
    /// <summary>
    /// 地板管理表，只实例化一个
    /// </summary>
    [System.Serializable]
    [CreateAssetMenu(menuName = "DataTable/MapData/GroundTable")]
    public class GroundDataTable : ScriptableObject, FrameworkNs.ConfigNs.IConfig
    {
        public Texture2DArray baseMap;
        public Texture2DArray smoothnessMap;
        private static GroundDataTable globalTable;
        [I18nText(true)] public List<Ground> groundList = new List<Ground>();


        public TextureAssets facilityGround;
        public TextureAssets TempnetureGround;
        public static GroundDataTable GlobalTable
        {
            get
            {
                // Uses Unity's object truth test. If the load found nothing or the asset was
                // destroyed, the next access tries to load it again.
                if (!globalTable)
                {
                    globalTable = (GroundDataTable)Resources.Load("DataTable/GroundDataTable");
                }
                return globalTable;
            }
        }
        public Ground GetGround(int ID)
        {
            // Out-of-range IDs return null instead of throwing, for example -1 or
            // groundList.Count.
            if (ID < 0 || ID >= groundList.Count)
            {
                return null;
            }
            return groundList[ID];
        }
    }

    [System.Serializable]
    public class Ground
    {
        /// <summary>
        /// 无效值表示为不用建造系统建造
        /// </summary>
        public int ID;
        public I18nText GroundNameI18n;
        public I18nText GroundCommentsI18n;
        public float Blend;

        public GroundGenRuleEnum rule;
        public bool useSeason;

        public int BuyPrice;

        //清洁消耗
        public float CleanlinessRate;

        /// <summary>
        /// Not saved with the asset, so it must be assigned at runtime. TileRule in
        /// GroundGenerativeRule reads it.
        /// </summary>
        [System.NonSerialized]
        public Vector2Int SpriteSize;

        //data provider
        [System.NonSerialized]
        public I_GameContentSources sources;

        /// <summary>
        /// Truncated with no minimum, unlike the style prices. For example, 15 × 0.5 = 7.5 gives 7.
        /// </summary>
        public int GetBuyPrice => (int) (BuyPrice *
                                         FrameworkNs.Module<GameModeModule>.Instance.GameStartParameter.Preset
                                             .BuyValueFactor);

        
        public Vector2Int[] sprite=new Vector2Int[1];
        public Vector2Int[] Season1=new Vector2Int[1];
        public Vector2Int[] Season2=new Vector2Int[1];
        public Vector2Int[] Season3=new Vector2Int[1];
        public Vector2Int[] Season4=new Vector2Int[1];
        #region  Multilingual settings
        [PostI18nText]
        public string GetGroundName() {return GroundNameI18n.GetText();}
        [PostI18nText]
        public string GetGroundComments() {return GroundCommentsI18n.GetText();}
        #endregion
    }
}
