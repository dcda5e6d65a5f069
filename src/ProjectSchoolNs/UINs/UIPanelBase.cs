/*
 * Serves as the base for UI panels that are run either through a state stack (OnPush/OnPop) or
 * through an IUIPanelManager. When UIPanelManager is set, OpenPanel is the exception: it always
 * runs the internal open directly. ClosePanel, DestoryPanel and PopState hand off to the manager,
 * and otherwise run the internal close and destroy steps themselves. The explicit IUIPanel and
 * IStateUIPanel members are how the manager and the stack call back in. OnInternalOpen and
 * OnInternalClose are guarded by isOpen, so their events, sounds, mask, pause and focus work
 * happen once per open or close. Gamepad focus goes through an optional UIPanelFocusPanel, looked
 * up lazily on the same GameObject.
 */
using FMODUnity;
using FrameworkNs;
using ProjectSchoolNs.AssetNs;
using ProjectSchoolNs.AudioNs;
using ProjectSchoolNs.FocusNs;
using ProjectSchoolNs.HighlightFrameNs;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityExtensions;
using ProjectSchoolNs.WorldNs;

namespace ProjectSchoolNs.UINs {
    /// <summary>
    /// UI面板基类，包含常用窗口接口
    /// </summary>
    public class UIPanelBase : StackStateComponent, IHighlightFrameTarget, IPointerEnterHandler, IStateUIPanel, IUIPanel {
        /// <summary>
        /// Used as the scene alias key and as the UIManager priority-reason key. When it is empty,
        /// Start skips alias registration.
        /// </summary>
        public string panelName;
        [LabelAttribute("创建时开启窗口")] public bool openPanelOnStart;
        public UnityEvent OnOpen;
        public UnityEvent OnClose;
        /// <summary>
        /// Changed only by OnInternalOpen and OnInternalClose. It makes repeated opens or closes do
        /// nothing and decides whether OnDestroy closes the panel.
        /// </summary>
        [NonSerialized] public bool isOpen;
        /// <summary>
        /// 是否更优先显示
        /// </summary>
        public float UIPriority;
        /// <summary>
        /// 是否需要遮罩
        /// </summary>
        public bool needMask;
        /// <summary>
        /// 是否需要暂停游戏
        /// </summary>
        public bool isTimePause;
        /// <summary>
        /// 打开时的音效
        /// </summary>
        [EventRef]
        public string OpenAudioEffect;
        /// <summary>
        /// 关闭时的音效
        /// </summary>
        [EventRef]
        public string CloseAudioEffect;
        /// <summary>
        /// 用于大键盘操作的导航重设
        /// </summary>
        protected UIPanelFocusPanel uiPanelFocusPanel;
        /// <summary>
        /// Set in OnDestroy once the close step has run.
        /// </summary>
        [NonSerialized] public bool isDestory;
        /// <summary>
        /// UI面板上下文
        /// </summary>
        private IUIPanelContext uiPanelContext;
        /// <summary>
        /// 销毁事件
        /// </summary>
        public event Action onDestroy;

        public void OpenWiki(string pageName) {
            UI_Main.Instance.ShowWiki(pageName, true);
        }

        /// <summary>
        /// 当前窗口是否可退回
        /// </summary>
        public virtual bool CanPop => true;

        /// <summary>
        /// A subclass may assign the focus panel before base Awake runs; otherwise it is looked up
        /// on the same GameObject.
        /// </summary>
        protected virtual void Awake() {
            if (!uiPanelFocusPanel) {
                uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
            }
        }

        /// <summary>
        /// The panel opens before the alias check, so it opens even when SceneObjectLibrary has no
        /// instance.
        /// </summary>
        protected virtual void Start() {
            if (openPanelOnStart) {
                OpenPanel();
            }

            if (SceneObjectLibrary.Instance == null)
                return;

            if (!string.IsNullOrEmpty(panelName)) {
                SceneObjectLibrary.AddAliasEntities(panelName, this.gameObject);
            }
        }


        protected virtual void OnDestroy() {

            // The alias is removed before closing. ClosePanel may still go through the manager if
            // one is set.
            if (SceneObjectLibrary.ChackHaveAliasEntities(panelName))
                SceneObjectLibrary.RemoveAliasEntities(panelName, this.gameObject);

            if (isOpen) {
                ClosePanel();
            }
            isDestory = true;
            // The pause registration is removed even if the panel was never opened with
            // isTimePause set.
            Singleton<UIManager>.Instance?.RemovePausePanel(this);
            // Subscribers run last, after the close and pause cleanup.
            onDestroy?.Invoke();
        }

        /// <summary>
        /// 退回
        /// </summary>
        public virtual void PopState() {
            // Subclasses override CanPop to block the pop. BigBack still returns true when the pop
            // is blocked.
            if (!CanPop)
                return;

            // With a manager, the manager pops; otherwise the main UI's state stack does.
            if (UIPanelManager != null) {
                UIPanelManager.PopPanel();
                return;
            }

            UI_Main.Instance.PopState();
        }

        /// <summary>
        /// The stack callback hands focus back, then runs the base pop and closes the panel. The
        /// `this` checks use Unity's overloaded equality, which makes a destroyed component compare
        /// as false.
        /// </summary>
        public override void OnPop() {
            if (Singleton<FocusManager>.Instance.IsEnableGamePad && this) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }

                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Pop(this);
                }
            }

            base.OnPop();
            ClosePanel();
        }

        /// <summary>
        /// Mirrors OnPop: focus is pushed first, then the base push runs, then the panel opens.
        /// </summary>
        public override void OnPush() {
            if (Singleton<FocusManager>.Instance.IsEnableGamePad && this) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }
                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Push(this);
                }
            }
            base.OnPush();
            OpenPanel();
        }

        public void SetActiveTrue() {
            gameObject.SetActive(true);
        }
        public void SetActiveFalse() {
            gameObject.SetActive(false);
        }

        /// <summary>
        /// Under Unity UI the first sibling is drawn first, so this places the panel behind its
        /// siblings. DelyDisplay() places it last, drawn on top.
        /// </summary>
        public void PrioritizeDisplay() {
            transform.SetAsFirstSibling();
        }

        public void DelyDisplay() {
            transform.SetAsLastSibling();
        }

        public void DelyDisplay(int index) {
            transform.SetSiblingIndex(index);
        }

        public virtual void OpenPanel() {
            OnInternalOpen();
        }

        /// <summary>
        /// With a manager, the manager is responsible for closing; the internal close runs only
        /// when there is no manager.
        /// </summary>
        public virtual void ClosePanel() {
            if (UIPanelManager != null) {
                UIPanelManager.ClosePanel<UIPanelBase>(this);
                return;
            }

            OnInternalClose();
        }

        public virtual void DestoryPanel() {
            if (UIPanelManager != null) {
                UIPanelManager.DestroyPanel<UIPanelBase>(this);
                return;
            }

            // Without a manager, the close runs first so its side effects happen and isOpen turns
            // false. OnDestroy, triggered by the destroy, then does not close the panel again.
            OnInternalClose();
            OnInternalDestroy();
        }

        public void DestroyObject(GameObject go) {
            Destroy(go);
        }

        public virtual void OnPointerEnter(PointerEventData eventData) {
            HighlightUtility.CleanHeightLightFrame(this);
        }

        /// <summary>
        /// 大返回按钮事件
        /// </summary>
        /// <returns>是否已生效返回操作</returns>
        public virtual bool BigBack() {
            PopState();
            return true;
        }

        /// <summary>
        /// UIModule is notified on every enable, whether or not isOpen is set.
        /// </summary>
        protected virtual void OnEnable() {
            if (Singleton<FocusManager>.Instance.IsEnableGamePad) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }
                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Enable(this);
                }
            }

            Module<UIModule>.Instance?.NotifyOpenPanel(this);
        }

        protected virtual void OnDisable() {
            if (Singleton<FocusManager>.Instance.IsEnableGamePad) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }
                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Disable(this);
                }
            }

            // Skips the notification when no UIModule instance exists.
            if (Module<UIModule>.Instance == null)
                return;

            Module<UIModule>.Instance?.NotifyClosePanel(this);
        }


        public IUIPanelContext Context => uiPanelContext;
        /// <summary>
        /// Set by whatever manages this panel. A non-null value reroutes ClosePanel, DestoryPanel
        /// and PopState.
        /// </summary>
        public IUIPanelManager UIPanelManager { get; set; }

        /// <summary>
        /// The context is only stored here; other code reads it through Context.
        /// </summary>
        void IUIPanel.SetContext(IUIPanelContext uiPanelContext) {
            this.uiPanelContext = uiPanelContext;
        }

        void IUIPanel.OnOpen() {
            OnInternalOpen();
        }

        void IUIPanel.OnClose(){
            OnInternalClose();
        }

        void IUIPanel.OnDestroyPanel() {
            OnInternalDestroy();
        }

        void IStateUIPanel.OnPop() {
            OnPop();
        }

        void IStateUIPanel.OnPush() {
            OnPush();
        }

        /// <summary>
        /// 内部打开逻辑
        /// </summary>
        protected virtual void OnInternalOpen() {
            // A second open does nothing, so OnOpen listeners, the sound and the mask and pause
            // registration run once per open.
            if (isOpen)
                return;
            isOpen = true;
            OnOpen?.Invoke();

            if (!string.IsNullOrEmpty(OpenAudioEffect)) {
                AudioManager.Instance.PlayOneShot(OpenAudioEffect);
            }

            if (needMask) {
                UIManager.Instance.AddMaskBGPanel(transform);
            }
            if (isTimePause) {
                UIManager.Instance.AddPausePanel(this);
            }

            // Only a positive priority is registered, under panelName.
            if (UIPriority > 0) {
                UIManager.Instance.RegisterPriorityReason(panelName, UIPriority);
            }

            if (Singleton<FocusManager>.Instance.IsEnableGamePad) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }
                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Open(this);
                }
            }
        }

        /// <summary>
        /// 内部关闭逻辑
        /// </summary>
        protected virtual void OnInternalClose() {
            if (!isOpen)
                return;

            isOpen = false;
            OnClose?.Invoke();

            if (!string.IsNullOrEmpty(CloseAudioEffect)) {
                AudioManager.Instance.PlayOneShot(CloseAudioEffect);
            }

            if (needMask) {
                UIManager.Instance.RemoveMaskBGPanel(transform);
            }

            if (isTimePause) {
                UIManager.Instance.RemovePausePanel(this);
            }

            // Unregistered on every close, even when UIPriority was not positive at open time.
            UIManager.Instance.UnregisterPriorityReason(panelName);

            if (Singleton<FocusManager>.Instance.IsEnableGamePad) {
                if (!uiPanelFocusPanel && this) {
                    uiPanelFocusPanel = GetComponent<UIPanelFocusPanel>();
                }
                if (uiPanelFocusPanel) {
                    uiPanelFocusPanel.Close(this);
                }
            }
        }

        /// <summary>
        /// The UnityEvent references are dropped before Destroy, so any later invocation finds
        /// null. Unity carries out the destroy at the end of the current frame.
        /// </summary>
        protected virtual void OnInternalDestroy() {
            OnClose = null;
            OnOpen = null;
            UnityEngine.Object.Destroy(gameObject);
        }
    }
}
