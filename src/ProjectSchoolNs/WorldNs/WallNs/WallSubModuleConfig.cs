/*
 * Config asset the wall sub-module reads on load: the wall-cut compute shader, two materials, the
 * built-in base and specular wall textures, and the wall data table.
 */
using System.Collections.Generic;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.WorldNs.WallNs
{
    [CreateAssetMenu(menuName = "DataTable/MapData/WallSubModuleConfig", fileName = "WallSubModuleConfig")]
    public class WallSubModuleConfig : ScriptableObject, IConfig
    {
        public ComputeShader Shader;
        public Material ScourcesMaterialWall;
        public Material ScourcesMaterialCross;
        public List<TextureAssets> wallTextureList;
        public WallDataTable WallDataTable;
    }
}
