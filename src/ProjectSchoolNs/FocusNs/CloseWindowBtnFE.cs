/*
 * Button focus element with two ButtonAB bindings that both end in OnInternalTrigger. The confirm
 * binding is requested with false and is set up only while the element is focused and
 * interactable. The back binding is requested with true and gets no explicit setup here. Only the
 * confirm binding is reported to OnGetActionBinds, and only when the element is interactable and
 * the binding is enabled.
 */
namespace ProjectSchoolNs.FocusNs
{
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using ProjectSchoolNs.InputNs.PresetNs;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.EventSystems;

    [AddComponentMenu("FE/CloseWindowBtnFE")]
    public class CloseWindowBtnFE : BaseButtonFE
    {
        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> confirmKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Confirm, new I18nText("确定"))
        };

        [SerializeField]
        private KeyConfigRef<ButtonKeyConfig> backKeyConfig = new KeyConfigRef<ButtonKeyConfig>()
        {
            KeyConfig = new ButtonKeyConfig(ButtonKeyType.Back, new I18nText("返回"))
        };

        private IActionBindHandle<ButtonAB> confirmHandle;

        private IActionBindHandle<ButtonAB> backHandle;

        protected override void OnInitController()
        {
            confirmHandle = this.ReqActionBind<ButtonAB>(false);
            confirmHandle.ActionBind.Init(confirmKeyConfig);
            confirmHandle.ActionBind.SetCallback(OnInternalTrigger);

            backHandle = this.ReqActionBind<ButtonAB>(true);
            backHandle.ActionBind.Init(backKeyConfig);
            backHandle.ActionBind.SetCallback(OnInternalTrigger);
        }

        protected override void OnGetActionBinds(ICollection<ActionBind> actionBinds)
        {
            // If the element is not interactable or the confirm binding is disabled, nothing is
            // reported, so no confirm prompt is listed.
            if (interactable && confirmHandle.ActionBind.IsEnabled)
            {
                actionBinds.Add(confirmHandle.ActionBind);
            }
        }

        protected override void OnFocusSelect()
        {
            base.OnFocusSelect();
            // Setup and Shutdown are each guarded by the value of interactable at the moment they
            // run.
            if (interactable)
            {
                confirmHandle.Setup();
            }
        }

        protected override void OnFocusDeselect()
        {
            if (interactable)
            {
                confirmHandle.Shutdown();
            }
            base.OnFocusDeselect();
        }
    }
}
