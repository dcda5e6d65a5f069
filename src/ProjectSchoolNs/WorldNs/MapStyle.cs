/*
 * Asset describing one map style: its localized name, nature ground textures, a material, season
 * settings and a TennkiConfig.
 */
using FrameworkNs.UtilitiesNs;
using ProjectSchoolNs.WorldNs.SeasonNs;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Serialization;
using UnityObject = UnityEngine.Object;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(fileName = "MapStyle", menuName = "DataTable/MapData/MapStyle")]
    public class MapStyle : ScriptableObject
    {
        [LabelText("地图风格名字")] 
        public I18nText styleName;
        
        [LabelText("自然地表")] 
        public TextureAssets natureGround;

        [LabelText("雪地材质")] 
        public Material GrassMat;

        /// <summary>
        /// FormerlySerializedAs loads data saved under the old SeasonConfig field name into
        /// seasonModuleConfig.
        /// </summary>
        [LabelText("季节配置")] 
        [FormerlySerializedAs("SeasonConfig")] 
        public SeasonConfig seasonModuleConfig;

        public TennkiConfig tennkiConfig;
    }
}
