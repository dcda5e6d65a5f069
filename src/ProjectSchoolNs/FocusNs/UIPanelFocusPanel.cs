/*
 * Maps a UI panel's open, close, enable, disable, push and pop calls onto focus container
 * registration. With autoLayer on, the layer comes from the panel: Mask when it needs a mask and
 * LocalBase otherwise, with Bottom for open, close, enable and disable and Middle0 for push and
 * pop. With autoLayer off, the serialized layer and sub-layer are registered directly with the
 * FocusManager singleton, and each call acts only for its own sub-layers.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [FocusProxyTarget(typeof(UIPanelBase))]
    [AddComponentMenu("FP/UIPanelFP")]
    public class UIPanelFocusPanel : BaseFocusPanel
    {
        [SerializeField]
        private bool autoLayer = true;

        [SerializeField]
        private FocusContainerLayerType layerType;

        /// <summary>
        /// Used only when autoLayer is false. It picks which calls register this panel: Block or
        /// Overlay for Open and Close, Bottom for Enable and Disable, and Middle0 to Middle3 for
        /// Push and Pop.
        /// </summary>
        [SerializeField]
        private FocusContainerSubLayerType subLayerType = FocusContainerSubLayerType.Middle0;

        /// <summary>
        /// The setter stores the given value as the flag.
        /// </summary>
        public bool AutoLayer
        {
            get => autoLayer;
            set => autoLayer = value;
        }

        public FocusContainerLayerType LayerType
        {
            get => layerType;
            set => layerType = value;
        }

        public FocusContainerSubLayerType SubLayerType
        {
            get => subLayerType;
            set => subLayerType = value;
        }

        public void Open(UIPanelBase uiPanelBase)
        {
            // Every lifecycle method here ignores a null or destroyed UI panel.
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                // Auto mode reacts to Open only for panels flagged openPanelOnStart. For example,
                // a panel with needMask true opens on Mask and Bottom, and one without it opens on
                // LocalBase and Bottom.
                if (uiPanelBase.openPanelOnStart)
                {
                    Open(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Bottom);
                }
            }
            else
            {
                // Sub-layers other than Block and Overlay match no case, so this call does nothing
                // for them.
                switch (subLayerType)
                {
                    case FocusContainerSubLayerType.Block:
                    case FocusContainerSubLayerType.Overlay:
                    {
                        Singleton<FocusManager>.Instance.RegisterFocusContainer(layerType, subLayerType, this, this);
                        break;
                    }
                }
            }
        }

        public void Close(UIPanelBase uiPanelBase)
        {
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                if (uiPanelBase.openPanelOnStart)
                {
                    Close(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Bottom);
                }
            }
            else
            {
                switch (subLayerType)
                {
                    case FocusContainerSubLayerType.Block:
                    case FocusContainerSubLayerType.Overlay:
                    {
                        Singleton<FocusManager>.Instance.UnregisterFocusContainer(layerType, subLayerType, this, this);
                        break;
                    }
                }
            }
        }

        public void Enable(UIPanelBase uiPanelBase)
        {
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                // Enable reopens on Bottom only if the panel is already open and flagged
                // openPanelOnStart, so enabling a closed panel registers nothing.
                if (uiPanelBase.isOpen && uiPanelBase.openPanelOnStart)
                {
                    Open(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Bottom);
                }
            }
            else
            {
                // With autoLayer off, the Bottom registration follows enable state rather than
                // open state.
                if (subLayerType is FocusContainerSubLayerType.Bottom)
                {
                    Singleton<FocusManager>.Instance.RegisterFocusContainer(layerType, subLayerType, this, this);
                }
            }
        }

        public void Disable(UIPanelBase uiPanelBase)
        {
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                // Unlike Close, Disable in auto mode closes the Bottom registration without
                // checking openPanelOnStart or isOpen.
                Close(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Bottom);
            }
            else
            {
                if (subLayerType is FocusContainerSubLayerType.Bottom)
                {
                    Singleton<FocusManager>.Instance.UnregisterFocusContainer(layerType, subLayerType, this, this);
                }
            }
        }

        public void Push(UIPanelBase uiPanelBase)
        {
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                // Push in auto mode opens on Middle0 whatever openPanelOnStart says, and Pop
                // closes the same layer pair.
                Open(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Middle0);
            }
            else
            {
                switch (subLayerType)
                {
                    case FocusContainerSubLayerType.Middle3:
                    case FocusContainerSubLayerType.Middle2:
                    case FocusContainerSubLayerType.Middle1:
                    case FocusContainerSubLayerType.Middle0:
                    {
                        Singleton<FocusManager>.Instance.RegisterFocusContainer(layerType, subLayerType, this, this);
                        break;
                    }
                }
            }
        }

        public void Pop(UIPanelBase uiPanelBase)
        {
            if (!uiPanelBase)
            {
                return;
            }
            if (autoLayer)
            {
                Close(uiPanelBase.needMask ? FocusContainerLayerType.Mask : FocusContainerLayerType.LocalBase, FocusContainerSubLayerType.Middle0);
            }
            else
            {
                switch (subLayerType)
                {
                    case FocusContainerSubLayerType.Middle3:
                    case FocusContainerSubLayerType.Middle2:
                    case FocusContainerSubLayerType.Middle1:
                    case FocusContainerSubLayerType.Middle0:
                    {
                        Singleton<FocusManager>.Instance.UnregisterFocusContainer(layerType, subLayerType, this, this);
                        break;
                    }
                }
            }
        }

    }
}
