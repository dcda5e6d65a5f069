/*
 * Abstract focus controller for a panel that owns a virtual focus sub-container and can optionally
 * hold a per-layer singleton slot. Awake gets or adds a BaseFocusPanel on the same GameObject,
 * initialises the sub-container with that object, and listens to its activate and deactivate
 * events. Activation claims the slot for singletonLayer in SingletonSubContainer, and deactivation
 * releases it unless the sub-container is being moved onto a stack. When the slot owner changes,
 * CanActive is re-read through NotifySelectableActiveChanged. The overlay methods open, reopen or
 * close the Overlay sub-layer of layerType.
 */
namespace ProjectSchoolNs.FocusNs
{
    using FrameworkNs.UtilitiesNs;
    using ProjectSchoolNs.InputNs;
    using UnityEngine;

    public abstract class BasePushPanelFC : FocusController
    {
        [SerializeField]
        protected bool useSingleton = true;

        [SerializeField]
        protected int singletonLayer;

        [SerializeField]
        protected FocusContainerLayerType layerType;

        [SerializeField]
        protected CommonVirtualFocusSubContainer virtualFocusSubContainer;

        protected BaseFocusPanel overlayPanel;

        /// <summary>
        /// True when singletons are off, or when the slot for singletonLayer is empty or already
        /// held by this panel, so a second panel on the same layer cannot activate while another
        /// holds it.
        /// </summary>
        public override bool CanActive => !useSingleton || SingletonSubContainer.IsEmptyOrEquals(singletonLayer, this);

        public CommonVirtualFocusSubContainer VirtualFocusSubContainer
        {
            get
            {
                return virtualFocusSubContainer;
            }
            set
            {
                virtualFocusSubContainer = value;
            }
        }

        protected virtual void Awake()
        {
            var go = gameObject;

            overlayPanel = go.GetOrAddComponent<BaseFocusPanel>();

            // virtualFocusSubContainer must be assigned before Awake. It is initialised before its
            // events are hooked.
            virtualFocusSubContainer.Init(go);
            virtualFocusSubContainer.OnContainerActive += OnSubContainerActive;
            virtualFocusSubContainer.OnContainerDeactive += OnSubContainerDeactive;


            if (useSingleton)
            {
                // OnDestroy removes this handler under the same useSingleton check, so the flag
                // has to keep its value between Awake and OnDestroy.
                SingletonSubContainer.OnCurrentHandlerChanged += OnCurrentHandlerChanged;
            }
        }

        protected override void OnInitController()
        {
            // Adds the pushed sub-container's bind handle to this controller's own handle list.
            actionBindHandles.Add(virtualFocusSubContainer.PushVirtualFocusSubContainerVFC.ActionBindHandle);
        }

        protected virtual void OnDestroy()
        {
            if (useSingleton)
            {
                SingletonSubContainer.OnCurrentHandlerChanged -= OnCurrentHandlerChanged;
            }
        }

        protected virtual void OnCurrentHandlerChanged(int layer)
        {
            // With singletonLayer 2, an event for layer 3 is ignored, while an event for layer 2
            // or for -1 re-notifies.
            if (layer != singletonLayer && layer != -1)
                return;

            NotifySelectableActiveChanged();
        }

        protected virtual void OnSubContainerActive(bool fromStack)
        {
            if (useSingleton)
            {
                SingletonSubContainer.Set(singletonLayer, this);
            }
        }

        protected virtual void OnSubContainerDeactive(bool toStack)
        {
            // Deactivating onto a stack keeps the slot held. Only a deactivation that does not go
            // to the stack releases it.
            if (!toStack)
            {
                SingletonSubContainer.Unset(singletonLayer, this);
            }
        }

        public void ReOpenOverlayPanel()
        {
            overlayPanel.ReOpen(layerType, FocusContainerSubLayerType.Overlay);
        }

        public void OpenOverlayPanel()
        {
            overlayPanel.Open(layerType, FocusContainerSubLayerType.Overlay);
        }

        public void CloseOverlayPanel()
        {
            overlayPanel.Close(layerType, FocusContainerSubLayerType.Overlay);
        }
    }
}
