/*
 * Holds the family-circumstance table as a Unity asset and looks entries up by type. The lookup is
 * a dictionary rebuilt from the serialized array whenever the asset is enabled. The shared
 * instance is fetched from the framework's config manager. Each entry pairs a type with a daily
 * fee range, a pocket money range and a default detail config.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using Zennerix.CharacterSystem;
using System.Collections.Generic;
using UnityEngine;
namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName = "FamilyCircumstanceConfig", menuName = "DataTable/Character/FamilyCircumstanceConfig")]
    public class FamilyCircumstanceConfig : ScriptableObject, IConfig
    {
        [SerializeField] private FamilyCircumstance[] circumstances;

        public static FamilyCircumstanceConfig instance => Framework.ConfigMgr.GetConfig<FamilyCircumstanceConfig>();

        private void OnEnable()
        {
            if (dict == null)
                dict = new Dictionary<FamilyCircumstancesType, FamilyCircumstance>();
            dict.Clear();
            foreach (var item in circumstances)
            {
                // Assigning through the indexer means a duplicated type keeps the later array
                // entry instead of throwing.
                dict[item.type] = item;
            }
        }

        /// <summary>
        /// A type with no entry yields null.
        /// </summary>
        public FamilyCircumstance Get(FamilyCircumstancesType type) => dict.GetValueOrDefault(type);
        private Dictionary<FamilyCircumstancesType, FamilyCircumstance> dict = new();
    }

    [System.Serializable]
    public class FamilyCircumstance
    {
        public FamilyCircumstancesType type;
        public Vector2Int dailyFeeRange;
        public Vector2Int pocketMoney;
        public FamilyDetailConfig defualtConfig;
    }
}
