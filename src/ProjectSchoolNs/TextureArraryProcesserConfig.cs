/*
 * Config asset listing groups of textures; each entry pairs a set of textures with a path string,
 * and the asset only holds this data.
 */
using FrameworkNs.ConfigNs;
using Sirenix.OdinInspector;
using Sirenix.Serialization;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.RenderGraphModule;

namespace ProjectSchoolNs
{
    [CreateAssetMenu(menuName = "DataTable/Tools/TextureArraryProcesserConfig", fileName = "TextureArraryProcesserConfig")]
    public class TextureArraryProcesserConfig : ScriptableObject, IConfig
    {
        [Serializable]
        public class ArraryConfig
        {
            public Texture2D[] textures;
            public string path;
        }

        public List<ArraryConfig> arraryConfig;
    }
}
