/*
 * Serializable reference to a key config that is either an inline value or a preset asset, plus a
 * free-form flag string; GetKeyConfig prefers the preset when one is assigned.
 */
using System;
using UnityEngine;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    /// <summary>
    /// 按键配置引用
    /// </summary>
    [Serializable]
    [I18nText]
    public class KeyConfigRef<TKeyConfig> where TKeyConfig : IKeyConfig
    {
        /// <summary>
        /// 预设路径
        /// </summary>
        private const string presetPath = "Assets/DependentAssets/InputPreset";

        /// <summary>
        /// 当前的标记
        /// </summary>
        [SerializeField] private string flag;

        /// <summary>
        /// 使用的预设
        /// </summary>
        [I18nText] 
        [SerializeField] 
        private KeyConfigPreset<TKeyConfig> keyConfigPreset;

        /// <summary>
        /// 是否存在预设
        /// </summary>
        public bool HasPreset => keyConfigPreset != null;

        /// <summary>
        /// 是否存在配置
        /// </summary>
        public bool HasConfig => keyConfigs is { Length: 1 };

        /// <summary>
        /// 标记
        /// </summary>
        public string Flag
        {
            get => flag;
            set => flag = value;
        }

        /// <summary>
        /// 当前使用的配置
        /// </summary>
        public TKeyConfig KeyConfig
        {
            // The inline config is stored as an array of at most one element; an empty or null
            // array reads as default.
            get => keyConfigs is { Length: > 0 } ? keyConfigs[0] : default;
            // Assigning null leaves a null array, so HasConfig turns false and the getter returns
            // default.
            set => keyConfigs = value == null ? null : new[] { value };
        }

        /// <summary>
        /// 判断配置是否为空
        /// </summary>
        public bool IsEmpty => KeyConfig is null && !keyConfigPreset;

        /// <summary>
        /// 当前使用的预设
        /// </summary>
        public KeyConfigPreset<TKeyConfig> KeyConfigPreset
        {
            get => keyConfigPreset;
            set => keyConfigPreset = value;
        }

        /// <summary>
        /// 按键配置
        /// </summary>
        [I18nText]
        [SerializeField]
        private TKeyConfig[] keyConfigs = new TKeyConfig[0];

        public KeyConfigRef(TKeyConfig keyConfig)
        {
            keyConfigs = new[] { keyConfig };
        }

        public KeyConfigRef()
        {
        }

        /// <summary>
        /// 获取按键配置
        /// </summary>
        public TKeyConfig GetKeyConfig()
        {
            // Uses Unity's object bool conversion, so a missing or destroyed preset falls back to
            // the inline config; with both set, the preset's config is returned.
            if (this.KeyConfigPreset)
            {
                return this.KeyConfigPreset.KeyConfig;
            }

            return KeyConfig;
        }
    }
}
