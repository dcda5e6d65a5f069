/*
 * A push-panel controller that also drives a display handle. While enabled, it opens the overlay
 * sub-layer of overlayPanel for layerType and closes it on disable. As the pushed sub-container
 * becomes active or inactive, it reopens or closes focusPanelDisplayHandle before handing over to
 * the base handler.
 */
using ProjectSchoolNs.InputNs.ActionBindNs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [AddComponentMenu("FE/PushCommonFocusPanelFC")]
    public class PushCommonFocusPanelFC : BasePushPanelFC
    {
        [SerializeField]
        private FocusPanelDisplayHandle focusPanelDisplayHandle;

        public FocusPanelDisplayHandle FocusPanelDisplayHandle
        {
            get => focusPanelDisplayHandle;
            set => focusPanelDisplayHandle = value;
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            // Opened after base.OnEnable and closed before base.OnDisable, so the overlay stays
            // open only inside the base class's enabled span.
            overlayPanel.Open(layerType, FocusContainerSubLayerType.Overlay);
        }
        
        protected override void OnDisable()
        {
            overlayPanel.Close(layerType, FocusContainerSubLayerType.Overlay);
            base.OnDisable();
        }

        protected override void OnInitController()
        {
            base.OnInitController();
        }

        protected override void OnSubContainerActive(bool fromStack)
        {
            // The display is reopened before the base activation logic runs, and closed before the
            // base deactivation logic.
            focusPanelDisplayHandle.ReOpen();
            base.OnSubContainerActive(fromStack);            
        }

        protected override void OnSubContainerDeactive(bool toStack)
        {
            focusPanelDisplayHandle.Close();
            base.OnSubContainerDeactive(toStack);
        }
    }
}
