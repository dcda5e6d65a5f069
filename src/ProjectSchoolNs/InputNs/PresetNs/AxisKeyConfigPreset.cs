using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    /// <summary>
    /// 轴按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/AxisKeyConfigPreset")]
    public class AxisKeyConfigPreset : KeyConfigPreset<AxisKeyConfig>
    {
    }
}
