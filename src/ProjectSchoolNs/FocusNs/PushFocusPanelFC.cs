/*
 * A push-panel controller whose initialisation only adds the action binding handle of the virtual
 * sub-container's push controller to actionBindHandles; it replaces the base OnInitController
 * rather than calling it.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FC/PushFocusPanelFC")]
    public class PushFocusPanelFC : BasePushPanelFC
    {
        [SerializeField]
        private FocusPanel focusPanel;

        public FocusPanel FocusPanel
        {
            get => focusPanel;
            set => focusPanel = value;
        }

        protected override void OnInitController()
        {
            actionBindHandles.Add(virtualFocusSubContainer.PushVirtualFocusSubContainerVFC.ActionBindHandle);
        }
    }
}
