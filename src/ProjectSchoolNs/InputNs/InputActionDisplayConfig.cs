/*
 * ScriptableObject asset, created from the editor's DataTable menu, that holds per-device display
 * configs, control-path display items and the prefab names used for key display elements. Every
 * prefab name defaults to "KeyDisplayElement" except ButtonABPrefab.
 */
using FrameworkNs.ConfigNs;
using ProjectSchoolNs.FocusNs;
using UnityEngine;

namespace ProjectSchoolNs.InputNs
{
    [CreateAssetMenu(menuName = "DataTable/System/InputActionDisplayConfig",
        fileName = "InputActionDisplayConfig")]
    public class InputActionDisplayConfig : ScriptableObject, IConfig
    {
        public InputActionDeviceDisplayConfig[] DisplayConfigs;

        public InputControlPathDisplayItem[] InputActionPathDisplayItems;

        public string DefaultABPrefab = "KeyDisplayElement";

        public string ButtonABPrefab = "KeyDisplayElementFromButtonAB";

        public string FreeNavABPrefab = "KeyDisplayElement";

        /// <summary>
        /// Defaults to four entries, all using the same element prefab.
        /// </summary>
        public KeyDisplayType[] AxisDisplayTypes = new[]
        {
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
        };

        /// <summary>
        /// Defaults to nine entries, all using the same element prefab.
        /// </summary>
        public KeyDisplayType[] NavigateDisplayTypes = new[]
        {
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
            new KeyDisplayType("KeyDisplayElement"),
        };
    }
}
