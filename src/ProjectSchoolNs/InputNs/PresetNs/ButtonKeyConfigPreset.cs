using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    /// <summary>
    /// 按钮按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/ButtonKeyConfigPreset")]
    public class ButtonKeyConfigPreset : KeyConfigPreset<ButtonKeyConfig>
    {
    }
}
