/*
 * Virtual focus controller with one button binding, by default the Confirm key with a localized
 * label, that pushes the sub-container it was initialised with onto its focus container.
 */
using Sirenix.OdinInspector;
using System;
using ProjectSchoolNs.InputNs;
using ProjectSchoolNs.InputNs.ActionBindNs;
using ProjectSchoolNs.InputNs.PresetNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [Serializable]
    public class PushVirtualFocusSubContainerVFC : VirtualFocusController
    {
        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> keyConfig = new ()
        {
            KeyConfig = new (ButtonKeyType.Confirm, new I18nText("进入"))
        };

        private IActionBindHandle<ButtonAB> actionBindHandle;
        
        public KeyConfigRef<ButtonKeyConfig> KeyConfig
        {
            get => keyConfig;
            set => keyConfig = value;
        }

        /// <summary>
        /// 仅当虚拟焦点容器激活时有效
        /// </summary>
        public IActionBindHandle<ButtonAB> ActionBindHandle => actionBindHandle;

        protected override void OnInitController()
        {
            // OnInitController runs only once per instance, so the binding and its callback are
            // created a single time even if Init is called again.
            actionBindHandle = ReqActionBind<ButtonAB>();
            actionBindHandle.ActionBind.Init(keyConfig);
            actionBindHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            focusContainer?.PushFocusSubContainer(focusSubContainer);
        }

    }
}
