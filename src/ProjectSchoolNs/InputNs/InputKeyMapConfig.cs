using System;
using FrameworkNs.ConfigNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    /// <summary>
    /// 输入按键配置
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/System/InputKeyMapConfig", fileName = "InputKeyMapConfig")]
    public class InputKeyMapConfig : ScriptableObject, IConfig
    {
        /// <summary>
        /// 输入按键配置
        /// </summary>
        public InputKeyConfig[] InputKeyConfigs;
    }

    /// <summary>
    /// 输入按键配置
    /// </summary>
    [Serializable]
    public class InputKeyConfig
    {
        /// <summary>
        /// 键路径
        /// </summary>
        public string Key;

        /// <summary>
        /// 显示文本
        /// </summary>
        public I18nText DisplayText;

        /// <summary>
        /// 图标
        /// </summary>
        public Sprite Icon;

        /// <summary>
        /// Emoji文本
        /// </summary>
        public string EmojiText;
    }
}
