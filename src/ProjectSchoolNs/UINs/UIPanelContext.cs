/*
 * Holds the settings for creating a panel of type TUIPanel. These are a path that defaults to the
 * type's name, a UI layer, and a parent transform when the layer is Custom. Open and close
 * callbacks are kept as events, and OnOpen and OnClose pass the panel to their subscribers. The
 * register and unregister methods return the context so calls can be chained.
 */
using UnityEngine;
using UnityExtensions;

namespace ProjectSchoolNs.UINs {
    public class UIPanelContext<TUIPanel> : IUIPanelContext<TUIPanel> where TUIPanel : class, IUIPanel {
        public string PanelPath { get; set; }
        public UILayer Layer { get; set; }
        public Transform Parent { get; set; }

        public UIPanelContext(string panelPath, UILayer uiLayer) {
            PanelPath = panelPath;
            Layer = uiLayer;
        }

        /// <summary>
        /// Passing a parent always selects UILayer.Custom; the constructors that take a layer leave
        /// Parent null.
        /// </summary>
        public UIPanelContext(string panelPath, Transform parent) {
            PanelPath = panelPath;
            Layer = UILayer.Custom;
            this.Parent = parent;
        }

        public UIPanelContext(UILayer uiLayer) {
            // The path falls back to the panel type's simple name, without its namespace.
            PanelPath = typeof(TUIPanel).Name;
            Layer = uiLayer;
        }

        public UIPanelContext(Transform parent) {
            PanelPath = typeof(TUIPanel).Name;
            Layer = UILayer.Custom;
            this.Parent = parent;
        }

        public event UIPanelDelegate<TUIPanel> OpenCallback;

        public IUIPanelContext RegisterOnOpenCallback(UIPanelDelegate<IUIPanel> callback) {
            OpenCallback += callback;
            return this;
        }

        public IUIPanelContext UnregisterOnOpenCallback(UIPanelDelegate<IUIPanel> callback) {
            OpenCallback -= callback;
            return this;
        }

        public event UIPanelDelegate<TUIPanel> CloseCallback;

        public IUIPanelContext RegisterOnCloseCallback(UIPanelDelegate<IUIPanel> callback) {
            CloseCallback += callback;
            return this;
        }

        public IUIPanelContext UnregisterOnCloseCallback(UIPanelDelegate<IUIPanel> callback) {
            CloseCallback -= callback;
            return this;
        }

        public void OnOpen(TUIPanel uiPanel) {
            // With no subscribers this does nothing.
            OpenCallback?.Invoke(uiPanel);
        }

        public void OnClose(TUIPanel uiPanel) {
            CloseCallback?.Invoke(uiPanel);
        }
    }
}
