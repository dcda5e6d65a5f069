/*
 * Selectable focus element that offers a Back binding for closing a UIPanelBase. The binding is
 * requested with false, unlike the true used elsewhere in these files. It is set up and shut down
 * explicitly on enable and disable, and on focus select and deselect. A trigger either pops the
 * panel's state or closes the whole panel, depending on useStack.
 */
namespace ProjectSchoolNs.FocusNs
{
    using ProjectSchoolNs.UINs;
    using ProjectSchoolNs.UtilitiesNs;
    using ProjectSchoolNs.InputNs;
    using ProjectSchoolNs.InputNs.ActionBindNs;
    using System.Collections.Generic;
    using UnityEngine;

    [AddComponentMenu("FE/CloseUIPanelFE")]
    public class CloseUIPanelFE : SelectableFE
    {
        [SerializeField]
        private ActionDescriptionInfo actionDescriptionInfo = new ActionDescriptionInfo()
        {
            DescI18n = new I18nText("关闭"),
            DisplayType = DisplayType.ShowDetails
        };

        [SerializeField]
        [InitComponent]
        private UIPanelBase uiPanelBase;

        [SerializeField]
        private bool useStack;

        private IActionBindHandle<ButtonAB> backHandle;

        protected override void OnInitController()
        {
            backHandle = this.ReqActionBind<ButtonAB>(false);
            // The same description is given both to Init and to SetDescription.
            backHandle.ActionBind.Init(ButtonKeyType.Back, actionDescriptionInfo);
            backHandle.ActionBind.SetDescription(actionDescriptionInfo);
            backHandle.ActionBind.SetCallback(OnTrigger);
        }

        private void OnTrigger()
        {
            if (!uiPanelBase)
                return;

            // With useStack set, the panel goes back one state. Otherwise it closes outright.
            if (useStack)
            {
                uiPanelBase.PopState();
            }
            else
            {
                uiPanelBase.ClosePanel();
            }
        }

        protected override void OnEnableController()
        {
            backHandle.Setup();
        }

        protected override void OnDisableController()
        {
            backHandle.Shutdown();
        }

        protected override void OnGetActionBinds(ICollection<ActionBind> actionBinds)
        {
            // The back binding is always reported, with no interactable or enabled check.
            actionBinds.Add(backHandle.ActionBind);
        }

        protected override void OnFocusSelect()
        {
            base.OnFocusSelect();
            // Setup runs after the base selection, and Shutdown in OnFocusDeselect runs before the
            // base deselection.
            backHandle.Setup();
        }

        protected override void OnFocusDeselect()
        {
            backHandle.Shutdown();
            base.OnFocusDeselect();
        }
    }
}
