/*
 * Config asset listing every platform that PlatformUserSubmodule builds at load.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.CharacterNs
{
    [CreateAssetMenu(fileName = "PlatformUserModuleConfig", menuName = "DataTable/Character/PlatformUserModuleConfig")]
    public class PlatformUserModuleConfig : ScriptableObject, IConfig
    {
        public PlatformConfig[] platforms;
    }
}
