/*
 * Whenever this object is enabled while the UI scale setting is Large, it clears the current
 * selection through the map selecter submodule.
 */
using ProjectSchoolNs.SettingNs;
using ProjectSchoolNs.WorldNs;
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    public class LargeDeselectInspector : MonoBehaviour
    {
        private void OnEnable()
        {
            if (GameSettingManager.Instance.GameSettings.GenericSettings.UI_Scale.RawValue == UIScale.Large)
            {
                MapModule.Instance.MapSelecterSubModule.DeSelect();
            }
        }
    }
}
