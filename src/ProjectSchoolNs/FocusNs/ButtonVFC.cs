/*
 * Virtual focus controller that binds one ButtonAB from a key config given to the constructor or
 * set through the property, and raises OnConfirm when that binding fires. keyConfig is read only
 * in OnInitController, so a later change does not rebind.
 */
namespace ProjectSchoolNs.FocusNs
{
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using ProjectSchoolNs.InputNs.PresetNs;
    using System;
    using UnityEngine;

    [Serializable]
    public class ButtonVFC : VirtualFocusController
    {
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> keyConfig;

        private IActionBindHandle<ButtonAB> confirmHandle;

        /// <summary>
        /// Invoking with no subscribers does nothing.
        /// </summary>
        public event Action OnConfirm;
        public KeyConfigRef<ButtonKeyConfig> KeyConfig
        {
            get
            {
                return keyConfig;
            }
            set
            {
                keyConfig = value;
            }
        }

        public ButtonVFC(KeyConfigRef<ButtonKeyConfig> keyConfig)
        {
            this.keyConfig = keyConfig;
        }

        protected override void OnInitController()
        {
            confirmHandle = this.ReqActionBind<ButtonAB>(true);
            confirmHandle.ActionBind.Init(keyConfig);
            confirmHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            OnConfirm?.Invoke();
        }
    }
}
