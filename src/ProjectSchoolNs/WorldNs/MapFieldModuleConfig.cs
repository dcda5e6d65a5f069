/*
 * Asset holding the range field layer ids for cleaning, security and fire protection, a compute
 * shader, and updateCountIfDisplay, which defaults to 4.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(
        menuName = "DataTable/MapData/MapFieldModuleConfig")]
    public class MapFieldModuleConfig : ScriptableObject, IConfig, IBeforeBuildConfig
    {
        [RangeFieldLayerSelector] public long cleanLayerID;
        [RangeFieldLayerSelector] public long securityLayerID;
        [RangeFieldLayerSelector] public long fireproofLayerID;
        public ComputeShader computeShader;
        public int updateCountIfDisplay = 4;
    }
}
