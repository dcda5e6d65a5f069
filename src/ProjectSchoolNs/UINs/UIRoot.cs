using System.Collections.Generic;
using UnityEngine;
using UnityExtensions;
using UnityExtensions.Tween;


namespace ProjectSchoolNs.UINs {
    /// <summary>
    /// 通用UI壳
    /// </summary>
    public class UIRoot : MonoBehaviour {
        /// <summary>
        /// UI层级表
        /// </summary>
        [SerializeField] private List<UILayerBehaviour> uiLayers = new List<UILayerBehaviour>();
        /// <summary>
        /// 屏幕遮罩
        /// </summary>
        [SerializeField] private UIMaskBehaviour uiMaskBehaviour;
        /// <summary>
        /// 居中提示
        /// </summary>
        [SerializeField] private CenterTipsHandler centerTipsHandler;
        /// <summary>
        /// 弹窗提示
        /// </summary>
        [SerializeField] private TipsHandler tipsHandler;
        /// <summary>
        /// 消息框提示
        /// </summary>
        [SerializeField] private MessageBoxHandler messageBoxHandler;
        /// <summary>
        /// 动效管理器
        /// </summary>
        [SerializeField] private TweenPlayer tweenPlayer;
        /// <summary>
        /// 跳过界面管理器
        /// </summary>
        [SerializeField] private SkipUIHandler skipUIHandler;

        /// <summary>
        /// UI层级表
        /// </summary>
        public List<UILayerBehaviour> UILayers => uiLayers;
        /// <summary>
        /// 屏幕遮罩
        /// </summary>
        public UIMaskBehaviour UIMaskBehaviour => uiMaskBehaviour;

        /// <summary>
        /// 居中提示
        /// </summary>
        public CenterTipsHandler CenterTipsHandler => centerTipsHandler;
        /// <summary>
        /// 弹窗提示
        /// </summary>
        public TipsHandler TipsHandler => tipsHandler;
        /// <summary>
        /// 消息框提示
        /// </summary>
        public MessageBoxHandler MessageBoxHandler => messageBoxHandler;

        /// <summary>
        /// 动效管理器
        /// </summary>
        public TweenPlayer TweenPlayer => tweenPlayer;
        /// <summary>
        /// 跳过界面管理器
        /// </summary>
        public SkipUIHandler SkipUIHandler => skipUIHandler;
        /// <summary>
        /// 软消息V2 顶层UI
        /// </summary>
        public RectTransform SoftMessageRootV2 { get; set; }
        public RectTransform SoftVideoRoot { get; set; }
        /// <summary>
        /// 软消息 顶层UI
        /// </summary>
        public RectTransform SoftMessageRoot { get; set; }
        /// <summary>
        /// 挑战软消息 顶层UI
        /// </summary>
        public RectTransform ChallengeMessageRoot { get; set; }
        /// <summary>
        /// Set in OnDestroy so callers can tell that the root is being torn down.
        /// </summary>
        public bool IsDestroy { get; private set; }

        /// <summary>
        /// 设置所有根级UI激活状态
        /// </summary>
        public void SetAllVisible(bool isVisible) {
            // Applies to every layer in the serialized list; an empty list does nothing.
            foreach (UILayerBehaviour uiLayer in uiLayers) {
                uiLayer.SetVisible(isVisible);
            }
        }

        private void OnDestroy() {
            IsDestroy = true;
        }
    }
}
