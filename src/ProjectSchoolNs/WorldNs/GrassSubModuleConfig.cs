/*
 * Asset holding the grass mesh and the material used when the map style gives none.
 */
using FrameworkNs.ConfigNs;
using UnityEngine;
namespace ProjectSchoolNs.WorldNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/GrassSubModuleConfig", fileName = "GrassSubModuleConfig")]
    public class GrassSubModuleConfig : ScriptableObject, IConfig
    {
        public Mesh mesh;
        public Material instanceMaterial;
    }
}
