/*
 * Binds one configurable button that makes the map module's wall submodule change the wall
 * display. The key config has no default, so the key comes only from the serialized field.
 */
using UnityEngine;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.PresetNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using FrameworkNs;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.FocusNs
{
    public class WallModeFC : FocusController
    {
        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> buttonKeyConfig;

        private IActionBindHandle<ButtonAB> buttonHandle;

        protected override void OnInitController()
        {
            buttonHandle = ReqActionBind<ButtonAB>();
            buttonHandle.ActionBind.Init(buttonKeyConfig);
            buttonHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
             Module<MapModule>.Instance.WallSubModule.ChangeWallDisplay();
        }
    }
}
