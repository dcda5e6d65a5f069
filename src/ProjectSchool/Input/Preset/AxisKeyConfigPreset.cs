using ProjectSchool.Input.ActionBind;
using UnityEngine;

namespace ProjectSchool.Input.Preset
{
    /// <summary>
    /// 轴按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/AxisKeyConfigPreset")]
    public class AxisKeyConfigPreset : KeyConfigPreset<AxisKeyConfig>
    {
    }
}
