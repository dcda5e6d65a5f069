/*
 * Asset listing the masses configs; the masses sub-module reads it on load and indexes the entries
 * by id.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;

using UnityEngine;

namespace ProjectSchoolNs.CharacterNs.MassesNs
{
    [CreateAssetMenu(menuName = "DataTable/Character/MassesConfigCollector")]
    public class MassesSubModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        public MassesConfig[] MassesConfigs;
    }
}
