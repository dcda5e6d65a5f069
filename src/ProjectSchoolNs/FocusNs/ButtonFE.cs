/*
 * Button focus element that requests a ButtonAB binding at init. It configures the binding from
 * keyConfig when UseNewKeyConfig is set, and from the inline buttonKeyConfig otherwise. Either
 * way, a press goes to the base class's OnInternalTrigger. On enable, the binding's interactable
 * state is copied from the invoke handle.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.UINs;
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using ProjectSchoolNs.InputNs.PresetNs;
    using UnityEngine;
    using UnityEngine.EventSystems;
    using UnityEngine.UI;

    [AddComponentMenu("FE/ButtonFE")]
    public class ButtonFE : BaseButtonFE
    {
        [SerializeField]
        protected ButtonKeyConfig buttonKeyConfig = new ButtonKeyConfig()
        {
            KeyType = ButtonKeyType.Confirm,
            ActionDescriptionInfo = new ActionDescriptionInfo()
            {
                DescI18n = new I18nText("确定"),
            }
        };

        [SerializeField]
        protected KeyConfigRef<ButtonKeyConfig> keyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("确定")),
        };

        [SerializeField]
        public bool UseNewKeyConfig;

        protected IActionBindHandle<ButtonAB> actionBindHandle;

        public KeyConfigRef<ButtonKeyConfig> KeyConfig
        {
            get
            {
                return keyConfig;
            }
            set
            {
                // Setting the property also switches the element to keyConfig. The binding reads
                // it only in OnInitController, so an assignment made after init does not rebind.
                UseNewKeyConfig = true;
                keyConfig = value;
            }
        }

        protected override void OnInitController()
        {
            actionBindHandle = this.ReqActionBind<ButtonAB>(true);
            if (UseNewKeyConfig)
            {
                actionBindHandle.ActionBind.Init(keyConfig);
            }
            else
            {
                actionBindHandle.ActionBind.Init(buttonKeyConfig);
            }

            actionBindHandle.ActionBind.SetCallback(OnInternalTrigger);
        }

        protected override void OnEnableController()
        {
            // With no invoke handle, the binding is treated as interactable.
            actionBindHandle.ActionBind.SetInteractable(buttonInvokeHandle?.IsInteractable() ?? true);
        }
    }
}
