/*
 * Holds the tunable lighting values that MapLightingModule copies into itself on load: decay rate,
 * indoor darkness, voxel light range and compute shader.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.LightingNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/MapLightingModuleConfig", fileName = "MapLightingModuleConfig")]
    public class MapLightingModuleConfig : ScriptableObject, IConfig
    {
        #region 更新强度相关的参数

        [Range(0, 1)] public float decayRate; //衰减率

        public float insideDarkIntensity;

        public Vector2 VoxelLightRange;

        public ComputeShader shader;

        /// <summary>
        /// Unlike the other fields, this one is read from the config on every update rather than
        /// copied once.
        /// </summary>
        public float interiorSunlightFactor = 1f;

        #endregion
    }
}
