/*
 * ScriptableObject asset, created from the DataTable/Settings menu, that holds TextMeshPro font
 * assets: main fonts, precedence fonts and a font list for each language.
 */
using FrameworkNs;
using FrameworkNs.ConfigNs;
using UnityEngine;
using TMPro;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 游戏设置配置文件
    /// </summary>
    [UnityEngine.CreateAssetMenu(
         menuName = "DataTable/" +"Settings"+ "/GameSettingsConfig",
         fileName = "GameSettingsConfig")]
    public class GameSettingsConfig : ScriptableObject, IConfig
    {
        public TMP_FontAsset[] MainFontAssets;
        public TMP_FontAsset[] PrecedenceAssets;
        public LocalizationFontAsset[] LocalizationFontAssets;
    }

    /// <summary>
    /// 字体库
    /// </summary>
    [System.Serializable]
    public class LocalizationFontAsset
    {
        /// <summary>
        /// The language that this entry's FontAssets are listed for.
        /// </summary>
        public FrameworkNs.LocalizationNs.DefineLanguage Language;
        public TMP_FontAsset[] FontAssets;
    }

}
