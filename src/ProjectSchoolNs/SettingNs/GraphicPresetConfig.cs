/*
 * Config asset holding the graphics presets; GetGraphicPreset scans them in order and returns the
 * first with the requested type, or null for a missing or empty array or when no preset matches.
 * GraphicPreset is a serializable record of one preset's quality values.
 */
using System;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.SettingNs
{
    [CreateAssetMenu(menuName = "DataTable/Settings/GraphicPresetConfig", fileName = "GraphicPresetConfig")]
    public class GraphicPresetConfig : ScriptableObject, IConfig
    {
        public GraphicPreset[] GraphicPresets;

        /// <summary>
        /// When several presets share a type, only the first one is ever returned.
        /// </summary>
        public GraphicPreset GetGraphicPreset(GraphicPresetType presetType)
        {
            if (GraphicPresets == null || GraphicPresets.Length == 0)
                return null;

            for (int i = 0; i < GraphicPresets.Length; i++)
            {
                if (GraphicPresets[i].PresetType == presetType)
                    return GraphicPresets[i];
            }

            return null;
        }
    }
    
    [Serializable]
    public class GraphicPreset
    {
        public GraphicPresetType PresetType;

        public GraphicSettings.ShadowQualityType ShadowQualityType;

        public GraphicSettings.VegetationQualityType VegetationQualityType;

        public bool SMAA;

        public bool motionBlur;

        public bool ambientOcclusion;

        public bool depthOfField;

        public bool postprocessing;

        /// <summary>
        /// No range is enforced on renderScale here.
        /// </summary>
        public float renderScale;

        public bool fog;
    }
}
