/*
 * Focus controller with one ButtonAB binding, built from keyConfig, whose trigger closes a
 * DropdownFE. The dropdown can be set in the inspector or through the property. If it is unset,
 * Awake searches for it.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.UINs;
    using ProjectSchoolNs.UtilitiesNs;
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using ProjectSchoolNs.InputNs.PresetNs;
    using UnityEngine;

    [AddComponentMenu("FC/CloseDropdownFC")]
    public class CloseDropdownFC : FocusController
    {
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> keyConfig;

        [SerializeField]
        [InitComponent(InitComponentAttribute.FindType.Parent)]
        private DropdownFE dropdownFE;

        private IActionBindHandle<ButtonAB> backHandle;

        public DropdownFE DropdownFE
        {
            get
            {
                return dropdownFE;
            }
            set
            {
                dropdownFE = value;
            }
        }

        protected override void OnInitController()
        {
            backHandle = this.ReqActionBind<ButtonAB>(true);
            backHandle.ActionBind.Init(keyConfig);
            backHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void Awake()
        {
            if (!dropdownFE)
            {
                // GetComponentInParent checks this GameObject first and then its ancestors. If
                // nothing is found, the field stays null.
                dropdownFE = GetComponentInParent<DropdownFE>();
            }
        }

        private void OnTrigger()
        {
            // With no dropdown found, the key press does nothing.
            if (dropdownFE)
            {
                dropdownFE.CloseDropdown();
            }
        }
    }
}
