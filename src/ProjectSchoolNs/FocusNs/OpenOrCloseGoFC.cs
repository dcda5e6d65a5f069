/*
 * Binds one button key, Back by default, to toggling a target GameObject: each press flips its
 * activeSelf, and an unassigned target turns the press into a no-op.
 */
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/OpenOrCloseGoFC")]
    public class OpenOrCloseGoFC : FocusController
    {
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> keyConfig = new()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("开启/关闭"))
        };
        [SerializeField]
        private GameObject go;
        private IActionBindHandle<ButtonAB> handle;
        
        protected override void OnInitController()
        {
            handle = ReqActionBind<ButtonAB>();
            handle.ActionBind.Init(keyConfig);
            handle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            if (!go)
            {
                return;
            }
            
            // Reads activeSelf rather than activeInHierarchy, so a target under an inactive parent
            // still flips its own flag while staying hidden.
            go.SetActive(!go.activeSelf);
        }
    }
}
