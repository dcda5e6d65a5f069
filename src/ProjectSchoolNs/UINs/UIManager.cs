/*
 * Coordinates all UI: a persistent static root is created at init, and a swappable dynamic root,
 * supplied per scene, maps each UILayer to its layer behaviour. Panels are loaded once per file
 * name and cached in a dictionary until they are closed, destroyed or unregistered. PushPanel also
 * keeps them on a stack that PopPanel and PopAllPanel unwind. InitAsync must run first because it
 * creates the static root. Layer-based parenting works only after InitDynamicUIRoot. Most
 * message-box calls prefer the dynamic root and fall back to the static one, priority reasons go
 * to both roots, and skip registration prefers the static root.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using FrameworkNs;
using FrameworkNs.ManagerNs;
using FrameworkNs.UtilitiesNs;
using Sirenix.Utilities;
using Zennerix;
using UnityEngine;
using ProjectSchoolNs.CameraNs;
using ProjectSchoolNs.TimeNs;

namespace ProjectSchoolNs.UINs
{
    public class UIManager : Singleton<UIManager>, IManager, IUIPanelManager
    {
        /// <summary>
        /// Filled only by InitDynamicUIRoot and emptied on release, so before a dynamic root exists
        /// panels are not attached to any layer.
        /// </summary>
        private readonly Dictionary<UILayer, UILayerBehaviour> uiLayerBehaviours = new();
        /// <summary>
        /// Panels currently holding the UI pause; time is unpaused only when RemovePausePanel
        /// leaves this empty.
        /// </summary>
        private List<UIPanelBase> pausePanels = new();
        /// <summary>
        /// Panel cache keyed by the path's file name without extension, so
        /// "UI/Shop/ShopPanel.prefab" and "ShopPanel" both map to "ShopPanel" and share one entry.
        /// </summary>
        private Dictionary<string, IUIPanel> uiPanelDict = new();

        public StaticUIRoot StaticUIRoot => staticUIRoot;
        public UIRoot DynamicUIRoot => dynamicUIRoot;
        public TipsHandler TipsHandler => dynamicUIRoot.TipsHandler;

        /// <summary>
        /// Whenever a dynamic root is set, only its handler is asked, even if the static root is
        /// showing a box; the static root is consulted only without a dynamic root.
        /// </summary>
        public bool HasMessageBox
        {
            get
            {
                if (dynamicUIRoot != null)
                {
                    return dynamicUIRoot.MessageBoxHandler.IsDisplayingMessageBox();
                }

                return staticUIRoot != null && staticUIRoot.MessageBoxHandler != null && staticUIRoot.MessageBoxHandler.IsDisplayingMessageBox();
            }
        }

        public UIConfig UIConfig => uiConfig;

        #region 栈式UI管理

        /// <summary>
        /// Push stack; the top is the last element, and only the PushPanel overloads add to it.
        /// </summary>
        private List<IStateUIPanel> uiPanels = new();

        public IUIPanel CurrentPanel
        {
            get
            {
                if (uiPanels.Count <= 0) return null;
                return uiPanels[uiPanels.Count - 1];
            }
        }

        /// <summary>
        /// Falls back to Camera.main when the camera module or its MainControl is absent.
        /// </summary>
        public Camera Camera => Module<CameraModule>.Instance?.MainControl == null ? Camera.main : Module<CameraModule>.Instance.MainControl.Camera;

        /// <summary>
        /// Calls OnPop from top to bottom, then clears the stack; popped panels stay in the cache.
        /// </summary>
        public void PopAllPanel()
        {
            for (var index = uiPanels.Count - 1; index >= 0; index--)
            {
                var uiPanel = uiPanels[index];
                uiPanel.OnPop();
            }

            uiPanels.Clear();
        }

        public void PopPanel()
        {
            if (uiPanels.Count <= 0)
            {
                return;
            }

            // The entry is removed before OnPop runs, so code inside OnPop already sees the stack
            // without this panel.
            var uiPanel = uiPanels[uiPanels.Count - 1];
            uiPanels.RemoveAt(uiPanels.Count - 1);
            uiPanel.OnPop();
        }

        /// <summary>
        /// Stacks an existing instance only: no loading, layer parenting, context or cache entry.
        /// </summary>
        public TUIPanel PushPanel<TUIPanel>(TUIPanel uiPanel)
            where TUIPanel : MonoBehaviour, IStateUIPanel
        {
            uiPanels.Add(uiPanel);
            uiPanel.OnPush();
            return uiPanel;
        }

        public TUIPanel PushPanel<TUIPanel>(UIPanelContext<TUIPanel> uiPanelContext)
            where TUIPanel : MonoBehaviour, IStateUIPanel
        {
            // A cached instance is reused, so pushing the same path again puts that same instance
            // on the stack a second time; a failed load returns null and nothing is stacked.
            if (!LoadUIPanel(uiPanelContext.PanelPath, out TUIPanel uiPanel))
            {
                return default;
            }

            uiPanel.UIPanelManager = this;
        
            // With a known layer the panel is registered there and parented with
            // worldPositionStays false, keeping its local layout relative to the layer; a Custom
            // layer with no Parent, or an unmapped layer, leaves the panel where it is.
            if (uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
            {
                uiLayerBehaviour.RegisterPanel(uiPanel);
                uiPanel.transform.SetParent(uiLayerBehaviour.RectTransform, false);
            }
            else if (uiPanelContext.Layer == UILayer.Custom)
            {
                if (uiPanelContext.Parent)
                {
                    uiPanel.transform.SetParent(uiPanelContext.Parent, false);
                }
            }
            
            uiPanels.Add(uiPanel);
            // The context is set before OnPush, so OnPush can read it.
            uiPanel.SetContext(uiPanelContext);
            uiPanel.OnPush();

            return uiPanel;
        }

        /// <summary>
        /// Same loading and parenting as PushPanel, but the panel is not stacked and OnOpen is
        /// called instead of OnPush.
        /// </summary>
        public TUIPanel OpenPanel<TUIPanel>(UIPanelContext<TUIPanel> uiPanelContext) where TUIPanel : MonoBehaviour, IUIPanel
        {
            if (!LoadUIPanel(uiPanelContext.PanelPath, out TUIPanel uiPanel))
            {
                return default;
            }

            uiPanel.UIPanelManager = this;
            
            if (uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
            {
                uiLayerBehaviour.RegisterPanel(uiPanel);
                uiPanel.transform.SetParent(uiLayerBehaviour.RectTransform, false);
            }
            else if (uiPanelContext.Layer == UILayer.Custom)
            {
                if (uiPanelContext.Parent)
                {
                    uiPanel.transform.SetParent(uiPanelContext.Parent, false);
                }
            }
            
            uiPanel.SetContext(uiPanelContext);
            uiPanel.OnOpen();

            return uiPanel;
        }

        /// <summary>
        /// Returns false for an empty path or a missing prefab. On a cache hit it returns true with
        /// the cached instance cast to the requested type; otherwise it instantiates the prefab and
        /// caches its component.
        /// </summary>
        private bool LoadUIPanel<TUIPanel>(string panelPath, out TUIPanel uiPanel) where TUIPanel : MonoBehaviour, IUIPanel
        {
            if (string.IsNullOrEmpty(panelPath))
            {
                uiPanel = null;
                return false;
            }

            var uiPanelName = Path.GetFileNameWithoutExtension(panelPath);
            if (uiPanelDict.TryGetValue(uiPanelName, out var iUIPanel))
            {
                uiPanel = iUIPanel as TUIPanel;
                return true;
            }

            // A path containing '/' is loaded through the asset manager; a bare name is looked up
            // in the ObjectTable UI data.
            var prefab = panelPath.Contains('/') ? Framework.AssetMgr.LoadAsset<GameObject>(panelPath) : ObjectTable.GetUIData(panelPath);
            if (prefab == null)
            {
                uiPanel = null;
                return false;
            }

            // Instantiated with no parent; the caller attaches it to a layer afterwards.
            var gameObject = UnityEngine.Object.Instantiate(prefab);
            uiPanel = gameObject.GetComponent<TUIPanel>();
            uiPanelDict[uiPanelName] = uiPanel;
            return true;
        }

        /// <summary>
        /// Removing the cache entry means the next open of this path loads a fresh instance; the
        /// panel is not removed from the push stack.
        /// </summary>
        public void ClosePanel<TUIPanel>(TUIPanel uiPanel) where TUIPanel : MonoBehaviour, IUIPanel
        {
            var uiPanelContext = uiPanel.Context;
            if (uiPanelContext != null)
            {
                if (!string.IsNullOrEmpty(uiPanelContext.PanelPath))
                {
                    var uiPanelName = Path.GetFileNameWithoutExtension(uiPanelContext.PanelPath);
                    uiPanelDict.Remove(uiPanelName);
                }

                if (uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
                {
                    uiLayerBehaviour.UnregisterPanel(uiPanel);
                }
            }

            uiPanel.OnClose();
        }

        public void DestroyPanel<T>(T uiPanel) where T : MonoBehaviour, IUIPanel
        {
            ClosePanel(uiPanel);
            uiPanel.OnDestroyPanel();
        }
        
        /// <summary>
        /// Accepts the interface type; unlike ClosePanel, the layer is unregistered only when the
        /// context has a non-empty PanelPath.
        /// </summary>
        public void DestroyPanel(IUIPanel uiPanel)
        {
            if (ObjectUtility.IsNull(uiPanel))
            {
                return;
            }
            
            var uiPanelContext = uiPanel.Context;
            if (uiPanelContext != null && !string.IsNullOrEmpty(uiPanelContext.PanelPath))
            {
                var uiPanelName = Path.GetFileNameWithoutExtension(uiPanelContext.PanelPath);
                uiPanelDict.Remove(uiPanelName);
            
                if (uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
                {
                    uiLayerBehaviour.UnregisterPanel(uiPanel);
                }
            }
            uiPanel.OnClose();
            uiPanel.OnDestroyPanel();
        }

        #endregion

        #region IManager

        private UIConfig uiConfig;
        private StaticUIRoot staticUIRoot;
        private UIRoot dynamicUIRoot;

        /// <summary>
        /// Runs from InitAsync; DontDestroyOnLoad keeps the static root alive across scene loads.
        /// </summary>
        private void Init()
        {
            uiConfig = Framework.ConfigMgr.GetConfig<UIConfig>();
            staticUIRoot = Instantiate(uiConfig.StaticUIRoot);
            DontDestroyOnLoad(staticUIRoot.gameObject);
        }

        /// <summary>
        /// Replaces the whole layer map; if two behaviours share a Layer, the later one wins. The
        /// previous dynamic root is not destroyed here.
        /// </summary>
        public void InitDynamicUIRoot(UIRoot uiRoot)
        {
            dynamicUIRoot = uiRoot;
            uiLayerBehaviours.Clear();
            foreach (var uiLayerBehaviour in uiRoot.UILayers)
            {
                uiLayerBehaviours[uiLayerBehaviour.Layer] = uiLayerBehaviour;
            }
        }

        public void ReleaseDynamicUIRoot(UIRoot uiRoot)
        {
            // Clears the mask, the layer map and the pause list before destroying the root; the
            // destroy is guarded and any exception is logged rather than thrown.
            staticUIRoot.UIMaskBehaviour.ResetState();
            uiLayerBehaviours.Clear();
            pausePanels.Clear();
            try
            {
                if (uiRoot != null && !uiRoot.IsDestroy && uiRoot.gameObject)
                {
                    DestroyImmediate(uiRoot.gameObject);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Each layer is cleaned inside its own try, so one layer throwing does not stop the rest.
        /// </summary>
        public void CleanAllPanel()
        {
            foreach (var (_, uiLayerBehaviour) in uiLayerBehaviours)
            {
                try
                {
                    uiLayerBehaviour.CleanAllPanel();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        public void CleanAllPanel(UILayer uiLayer)
        {
            if (uiLayerBehaviours.TryGetValue(uiLayer, out var uiLayerBehaviour))
            {
                uiLayerBehaviour.CleanAllPanel();
            }
        }

        public void SetAllVisible(bool isVisible)
        {
            if (staticUIRoot)
            {
                staticUIRoot.SetAllVisible(isVisible);
            }

            if (dynamicUIRoot)
            {
                dynamicUIRoot.SetAllVisible(isVisible);
            }
        }

        public void SetActive(bool isActive)
        {
            if (staticUIRoot)
            {
                staticUIRoot.gameObject.SetActive(isActive);
            }

            if (dynamicUIRoot)
            {
                dynamicUIRoot.gameObject.SetActive(isActive);
            }
        }
        
        /// <summary>
        /// The two soft-message layers use dedicated transforms on the dynamic root; without one,
        /// they fall through to the layer map, and null is returned when nothing matches.
        /// </summary>
        public RectTransform GetLayerTransform(UILayer layer)
        {
            switch (layer)
            {
                case UILayer.SoftmessageUI:
                    if (dynamicUIRoot)
                    {
                        return dynamicUIRoot.SoftMessageRoot;
                    }
                    break;
                case UILayer.SoftmessageUIV2:
                    if (dynamicUIRoot)
                    {
                        return dynamicUIRoot.SoftMessageRootV2;
                    }
                    break;
            }

            if (uiLayerBehaviours.TryGetValue(layer, out var uiLayerBehaviour))
            {
                return uiLayerBehaviour.RectTransform;
            }

            return null;
        }

        /// <summary>
        /// The value comes from the dynamic root's handler if present, else the static one, else 0.
        /// </summary>
        public float MessagePriority
        {
            get
            {
                if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
                {
                    return dynamicUIRoot.MessageBoxHandler.RefreshMaxPriority();
                }

                if (staticUIRoot && staticUIRoot.MessageBoxHandler)
                {
                    return staticUIRoot.MessageBoxHandler.RefreshMaxPriority();
                }

                return 0;
            }
        }

        public bool IsDisplayingMessageBox()
        {
            if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
            {
                return dynamicUIRoot.MessageBoxHandler.IsDisplayingMessageBox();
            }

            return staticUIRoot && staticUIRoot.MessageBoxHandler && staticUIRoot.MessageBoxHandler.IsDisplayingMessageBox();
        }

        /// <summary>
        /// Only one root's box is closed: the dynamic handler when present, otherwise the static
        /// one.
        /// </summary>
        public void CloseMessageBox(bool force = false)
        {
            if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
            {
                dynamicUIRoot.MessageBoxHandler.CloseMessageBox(force);
            }
            else if (staticUIRoot && staticUIRoot.MessageBoxHandler)
            {
                staticUIRoot.MessageBoxHandler.CloseMessageBox(force);
            }
        }

        /// <summary>
        /// Unlike AddMessageBox, the reason is registered on both roots when both have handlers; an
        /// empty type is ignored.
        /// </summary>
        public void RegisterPriorityReason(string priorityType, float priority)
        {
            if (string.IsNullOrEmpty(priorityType))
            {
                return;
            }

            if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
            {
                dynamicUIRoot.MessageBoxHandler.RegisterPriorityReason(priorityType, priority);
            }

            if (staticUIRoot && staticUIRoot.MessageBoxHandler)
            {
                staticUIRoot.MessageBoxHandler.RegisterPriorityReason(priorityType, priority);
            }
        }

        public void UnregisterPriorityReason(string priorityType)
        {
            if (string.IsNullOrEmpty(priorityType))
            {
                return;
            }

            if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
            {
                dynamicUIRoot.MessageBoxHandler.UnregisterPriorityReason(priorityType);
            }

            if (staticUIRoot && staticUIRoot.MessageBoxHandler)
            {
                staticUIRoot.MessageBoxHandler.UnregisterPriorityReason(priorityType);
            }
        }

        /// <summary>
        /// The box is returned as given even when neither root has a handler, in which case it was
        /// not added anywhere.
        /// </summary>
        public TMessageBox AddMessageBox<TMessageBox>(TMessageBox messageBox, float priority = 0f) where TMessageBox : CommonMessageBox
        {
            if (dynamicUIRoot && dynamicUIRoot.MessageBoxHandler)
            {
                dynamicUIRoot.MessageBoxHandler.AddMessageBox(messageBox, priority);
            }
            else if (staticUIRoot && staticUIRoot.MessageBoxHandler)
            {
                staticUIRoot.MessageBoxHandler.AddMessageBox(messageBox, priority);
            }

            return messageBox;
        }

        /// <summary>
        /// 显示提示
        /// </summary>
        /// <param name="content"></param>
        public void ShowTips(string content)
        {
            if (string.IsNullOrEmpty(content)) return;

            // Moving the handler to last sibling draws the tips above the static root's other
            // children; this needs Init to have run.
            staticUIRoot.CenterTipsHandler.transform.SetAsLastSibling();
            staticUIRoot.CenterTipsHandler.Add(content);
        }


        /// <summary>
        /// 请求刷新TipsHandler
        /// </summary>
        public void RequestRefreshTips()
        {
            // Does nothing without a dynamic root or its TipsHandler; otherwise it closes the
            // current tips.
            if (!dynamicUIRoot) return;
            if (!dynamicUIRoot.TipsHandler) return;
            dynamicUIRoot.TipsHandler.CloseTips();
        }

        /// <summary>
        /// A null or destroyed panel is ignored. The same panel can be added twice and then needs
        /// two removals before time resumes.
        /// </summary>
        public void AddPausePanel(UIPanelBase uIPanelBase)
        {
            if (!uIPanelBase) return;
            pausePanels.Add(uIPanelBase);
            if (Module<TimeModule>.Instance != null)
            {
                Module<TimeModule>.Instance.SetUIPause(true);
            }
        }

        /// <summary>
        /// Removes one occurrence; if the list is then empty, the pause is lifted, even when the
        /// panel was never added.
        /// </summary>
        public void RemovePausePanel(UIPanelBase uIPanelBase)
        {
            pausePanels.Remove(uIPanelBase);
            if (pausePanels.Count == 0)
            {
                if (Module<TimeModule>.Instance != null)
                {
                    Module<TimeModule>.Instance.SetUIPause(false);
                }
            }
        }

        /// <summary>
        /// Masks always live on the static root.
        /// </summary>
        public void AddMaskBGPanel(Transform needMaskPanel)
        {
            staticUIRoot.UIMaskBehaviour.AddMaskPanel(needMaskPanel);
        }

        public void RemoveMaskBGPanel(Transform needMaskPanel)
        {
            if (staticUIRoot && staticUIRoot.UIMaskBehaviour)
            {
                staticUIRoot.UIMaskBehaviour.RemoveMaskPanel(needMaskPanel);
            }
        }

        public void RegisterPanel(IStateUIPanel uiPanel)
        {
            // Only the first registration per name takes effect; later panels with the same file
            // name return before UIPanelManager is set or the layer is told.
            var uiPanelContext = uiPanel.Context;
            if (uiPanelContext == null)
            {
                return;
            }

            // A null PanelPath gives a null key and returns early; an empty one gives an empty key.
            var uiPanelName = Path.GetFileNameWithoutExtension(uiPanelContext.PanelPath);
            if (uiPanelName == null)
            {
                return;
            }
            if (uiPanelDict.ContainsKey(uiPanelName))
            {
                return;
            }

            uiPanel.UIPanelManager = this;
            uiPanelDict[uiPanelName] = uiPanel;
            if (!uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
            {
                return;
            }

            uiLayerBehaviour.RegisterPanel(uiPanel);
        }

        /// <summary>
        /// Skipped when there is no context or path; otherwise it mirrors RegisterPanel by dropping
        /// the cache entry and the layer registration.
        /// </summary>
        public void UnregisterPanel(IStateUIPanel uiPanel)
        {
            var uiPanelContext = uiPanel.Context;

            if (uiPanelContext == null)
            {
                return;
            }

            if (string.IsNullOrEmpty(uiPanelContext.PanelPath))
            {
                return;
            }

            var uiPanelName = Path.GetFileNameWithoutExtension(uiPanelContext.PanelPath);
            uiPanelDict.Remove(uiPanelName);

            if (uiLayerBehaviours.TryGetValue(uiPanelContext.Layer, out var uiLayerBehaviour))
            {
                uiLayerBehaviour.UnregisterPanel(uiPanel);
            }
        }

        void IManager.Dispose() => Release();

        /// <summary>
        /// Init runs synchronously, so the coroutine completes in its first step.
        /// </summary>
        IEnumerator IManager.InitAsync()
        {
            Init();
            yield break;
        }

        /// <summary>
        /// Destroys both roots immediately and nulls the fields, so later calls see no roots.
        /// </summary>
        private void Release()
        {
            uiLayerBehaviours.Clear();
            pausePanels.Clear();
            if (staticUIRoot != null)
            {
                DestroyImmediate(staticUIRoot.gameObject);
            }

            staticUIRoot = null;

            if (dynamicUIRoot != null)
            {
                DestroyImmediate(dynamicUIRoot.gameObject);
            }

            dynamicUIRoot = null;
        }

        #endregion
        
        /// <summary>
        /// Only one handler receives the handle, preferring the static root; UnregisterSkip
        /// resolves the same way, so the roots must not change between the two calls.
        /// </summary>
        public void RegisterSkip(SkipHandle handle)
        {
            if (staticUIRoot && staticUIRoot.SkipUIHandler)
            {
                staticUIRoot.SkipUIHandler.RegisterSkip(handle);
                return;
            }

            if (dynamicUIRoot && dynamicUIRoot.SkipUIHandler)
            {
                dynamicUIRoot.SkipUIHandler.RegisterSkip(handle);
                return;
            }
        }
        
        public void UnregisterSkip(SkipHandle handle)
        {
            if (staticUIRoot && staticUIRoot.SkipUIHandler)
            {
                staticUIRoot.SkipUIHandler.UnregisterSkip(handle);
                return;
            }

            if (dynamicUIRoot && dynamicUIRoot.SkipUIHandler)
            {
                dynamicUIRoot.SkipUIHandler.UnregisterSkip(handle);
                return;
            }
        }
    }
}
