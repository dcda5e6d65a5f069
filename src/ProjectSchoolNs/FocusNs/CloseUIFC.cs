/*
 * Focus controller with one ButtonAB binding, built from keyConfig, whose trigger deactivates the
 * assigned ui GameObject.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.UtilitiesNs;
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using ProjectSchoolNs.InputNs.PresetNs;
    using UnityEngine;

    [AddComponentMenu("FC/CloseUIFC")]
    public class CloseUIFC : FocusController
    {
        [SerializeField]
        private GameObject ui;

        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> keyConfig;

        public GameObject UI
        {
            get
            {
                return ui;
            }
            set
            {
                ui = value;
            }
        }

        private IActionBindHandle<ButtonAB> backHandle;

        protected override void OnInitController()
        {
            backHandle = this.ReqActionBind<ButtonAB>(true);
            backHandle.ActionBind.Init(keyConfig);
            backHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            // A null ui makes the press a no-op. Deactivating an object that is already inactive
            // changes nothing.
            if (ui)
            {
                ui.SetActive(false);
            }
        }
    }
}
