/*
 * Exposes the serialized handlers of the persistent UI root, so other code can reach the mask,
 * centre tips, message box and skip button through one object.
 */
using UnityEngine;

namespace ProjectSchoolNs.UINs
{
    /// <summary>
    /// 常驻（跨场景）的界面根：面板挂点、遮罩、居中提示、消息框和跳过按钮
    /// </summary>
    public class StaticUIRoot : MonoBehaviour
    {
        [SerializeField] private RectTransform panelRoot;
        [SerializeField] private UIMaskBehaviour uiMaskBehaviour;
        [SerializeField] private CenterTipsHandler centerTipsHandler;
        [SerializeField] private MessageBoxHandler messageBoxHandler;
        [SerializeField] private SkipUIHandler skipUIHandler;

        /// <summary>
        /// 常驻面板的父节点；没有设置时用根本身
        /// </summary>
        public RectTransform PanelRoot => panelRoot ? panelRoot : transform as RectTransform;

        public UIMaskBehaviour UIMaskBehaviour => uiMaskBehaviour;

        public CenterTipsHandler CenterTipsHandler => centerTipsHandler;

        public MessageBoxHandler MessageBoxHandler => messageBoxHandler;

        public SkipUIHandler SkipUIHandler => skipUIHandler;

        public void SetAllVisible(bool isVisible)
        {
            // Only the panel root is toggled, so the other handlers stay visible. With no panel
            // root assigned nothing happens, even though PanelRoot falls back to this transform.
            if (panelRoot)
            {
                panelRoot.gameObject.SetActive(isVisible);
            }
        }
    }
}
