/*
 * Unity asset holding the morality table, indexed by MoralityType through a dictionary rebuilt
 * from the serialized array each time the asset is enabled. The shared instance is fetched from
 * the framework's config manager.
 */
using System.Collections.Generic;
using UnityEngine;
using Sirenix.OdinInspector;
using FrameworkNs.ConfigNs;
using FrameworkNs;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(fileName = "MoralityConfig", menuName = "DataTable/Character/MoralityConfig")]
    public class MoralityConfig : ScriptableObject, IConfig
    {
        [SerializeField] private Morality[] moralities;

        public static MoralityConfig instance => Framework.ConfigMgr.GetConfig<MoralityConfig>();

        private void OnEnable()
        {
            if (dict == null)
                dict = new Dictionary<MoralityType, Morality>();
            dict.Clear();
            foreach (var item in moralities)
            {
                // A later entry with the same type overwrites an earlier one.
                dict[item.type] = item;
            }
        }

        /// <summary>
        /// A type with no entry yields null.
        /// </summary>
        public Morality Get(MoralityType type) => dict.GetValueOrDefault(type);
        private Dictionary<MoralityType, Morality> dict = new();
    }

    [System.Serializable]
    public class Morality
    {
        public MoralityType type;
        public int baseManagementDifficulty;

    }
}
