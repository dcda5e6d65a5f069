/*
 * Opens and closes a focus panel at its configured layer and sub-layer, driven by Unity's
 * lifecycle calls. OnEnable opens it when openOnEnable is set, and OnDisable always closes it.
 * When openOnOtherGo is set, the panel follows a bound object's active state through a
 * FocusActiveNotify listener, which Awake subscribes and OnDestroy removes.
 */
using FrameworkNs;
using ProjectSchoolNs.UINs;
using UnityEngine;

namespace ProjectSchoolNs.FocusNs
{
    [FocusProxyTarget(typeof(UIPanelBase))]
    [AddComponentMenu("FP/FocusPanel")]
    public class FocusPanel : BaseFocusPanel
    {
        /// <summary>
        /// Keeps values that were serialized under the old field name "type".
        /// </summary>
        [UnityEngine.Serialization.FormerlySerializedAsAttribute("type")]
        [UnityEngine.SerializeField]
        private FocusContainerSubLayerType subLayerType = FocusContainerSubLayerType.Middle0;
        /// <summary>
        /// 聚焦层级类型
        /// </summary>
        public FocusContainerLayerType LayerType
        {
            get => layerType;
            set => layerType = value;
        }
        [SerializeField]
        private FocusContainerLayerType layerType;
        /// <summary>
        /// 聚焦子层级类型
        /// </summary>
        public FocusContainerSubLayerType SubLayerType
        {
            get => subLayerType;
            set => subLayerType = value;
        }
        /// <summary>
        /// 打开状态改变时自动切换Focus状态 前提窗口已经被初始化
        /// </summary>
        public bool OpenOnEnable
        {
            get => openOnEnable;
            set => openOnEnable = value;
        }
        [SerializeField]
        private bool openOnEnable;
        [SerializeField]
        private bool openOnOtherGo;
        [SerializeField]
        private GameObject bindGo;
        private FocusActiveNotify activeNotify;
        private void Awake()
        {
            if (openOnOtherGo)
            {
                if (bindGo)
                {
                    // The notifier reference is kept so OnDestroy can unsubscribe. Nothing is
                    // subscribed if bindGo is unset when Awake runs.
                    var notify = FocusActiveNotify.GetOrAdd(bindGo.transform);
                    notify.OnActiveStateChanged += OnActiveStateChanged;
                    activeNotify = notify;
                }
            }
        }

        private void OnDestroy()
        {
            if (activeNotify != null)
            {
                activeNotify.OnActiveStateChanged -= OnActiveStateChanged;
                activeNotify = null;
            }
        }

        private void OnActiveStateChanged()
        {
            // When bindGo is unset or destroyed, the panel's state is left as it is.
            if (bindGo)
            {
                if (bindGo.activeInHierarchy)
                {
                    Open();
                }
                else
                {
                    Close();
                }
            }
        }

        private void OnEnable()
        {
            if (openOnEnable)
            {
                Open();
            }

            // Brings the panel in line with bindGo's current state on enable. If both flags are
            // set and bindGo is inactive, the panel is opened and then closed at once.
            if (openOnOtherGo)
            {
                if (bindGo)
                {
                    OnActiveStateChanged();
                }
            }
        }

        private void OnDisable()
        {
            // Closes without checking whether the panel was opened.
            Close();
        }

        public void ReOpen()
        {
            ReOpen(layerType, subLayerType);
        }

        public void Open()
        {
            Open(layerType, subLayerType);
        }

        public void Close()
        {
            Close(layerType, subLayerType);
        }
    }
}
