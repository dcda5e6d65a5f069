using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs.PresetNs
{
    /// <summary>
    /// 方向按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/NavigateKeyConfigPreset")]
    public class NavigateKeyConfigPreset : KeyConfigPreset<NavigateKeyConfig>
    {
    }
}
