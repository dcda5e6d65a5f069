/*
 * A ScriptableObject asset holding one serialized TKeyConfig. It exposes the config as a
 * read-write typed property and, through IKeyConfigPreset, as a read-only IKeyConfig; the concrete
 * preset assets only fix TKeyConfig.
 */
using UnityEngine;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    /// <summary>
    /// 按键配置的预设
    /// </summary>
    [I18nText]
    public abstract class KeyConfigPreset<TKeyConfig> : ScriptableObject, IKeyConfigPreset where TKeyConfig : IKeyConfig
    {
        /// <summary>
        /// 按键配置
        /// </summary>
        [I18nText]
        [SerializeField]
        protected TKeyConfig keyConfig;

        /// <summary>
        /// 按键配置
        /// </summary>
        public TKeyConfig KeyConfig
        {
            get => keyConfig;
            set => keyConfig = value;
        }

        IKeyConfig IKeyConfigPreset.KeyConfig => keyConfig;
    }
}
