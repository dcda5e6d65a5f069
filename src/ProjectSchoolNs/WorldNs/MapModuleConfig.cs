/*
 * Config asset for the map module that references the MapRoot prefab and the shader replacement
 * table used when building.
 */
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using Sirenix.OdinInspector;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/MapModuleConfig", fileName = "MapModuleConfig")]
    public class MapModuleConfig : ScriptableObject, IConfig
    {
        [LabelText("地图根节点预制件")] 
        public MapRoot MapRootPrefab;

        [LabelText("构建替换Shader表")] 
        public ReplaceShaderConfig BuilderReplaceShaderConfig;
    }
}
