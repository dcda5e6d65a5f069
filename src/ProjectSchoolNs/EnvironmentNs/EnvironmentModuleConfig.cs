/*
 * Configuration asset for the environment: it references the scene's EnvironmentRoot, an
 * EnvironmentConfig, a shadow intensity value and the default TennkiConfig. TennkiModule reads
 * TennkiConfig from here when the current map style supplies no weather config of its own.
 */
using FrameworkNs;
using FrameworkNs.ArchiveNs;
using FrameworkNs.ConfigNs;
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.CharacterNs;
using ProjectSchoolNs.DialogueNs;
using ProjectSchoolNs.TimeNs;
using UnityEngine;

namespace ProjectSchoolNs.EnvironmentNs
{
    /// <summary>
    /// 环境模块配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/MapData/EnvironmentModuleConfig", fileName = "EnvironmentModuleConfig")]
    public class EnvironmentModuleConfig : ScriptableObject, IConfig
    {
        [SerializeField]
        private EnvironmentRoot environmentRoot;

        [SerializeField]
        private EnvironmentConfig environmentConfig;

        /// <summary>
        /// The field name is kept as it stands, since Unity serializes by field name.
        /// </summary>
        [SerializeField]
        private float shadowIntnsity;
        [SerializeField]
        private TennkiConfig tennkiConfig;

        public EnvironmentRoot EnvironmentRoot => environmentRoot;

        public EnvironmentConfig EnvironmentConfig => environmentConfig;

        public float ShadowIntnsity => shadowIntnsity;
        public TennkiConfig TennkiConfig => tennkiConfig;
    }
}
