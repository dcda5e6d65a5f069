using ProjectSchool.Input.ActionBind;
using UnityEngine;

namespace ProjectSchool.Input.Preset
{
    /// <summary>
    /// 按钮按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/ButtonKeyConfigPreset")]
    public class ButtonKeyConfigPreset : KeyConfigPreset<ButtonKeyConfig>
    {
    }
}
