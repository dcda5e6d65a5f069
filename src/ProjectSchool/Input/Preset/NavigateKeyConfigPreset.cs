using ProjectSchool.Input.ActionBind;
using UnityEngine;

namespace ProjectSchool.Input.Preset
{
    /// <summary>
    /// 方向按键的配置的预设
    /// </summary>
    [CreateAssetMenu(menuName = "DataTable/Input/NavigateKeyConfigPreset")]
    public class NavigateKeyConfigPreset : KeyConfigPreset<NavigateKeyConfig>
    {
    }
}
