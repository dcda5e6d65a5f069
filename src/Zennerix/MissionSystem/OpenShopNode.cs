/*
 * Opens a shop panel for the configured Shop on a chosen UI layer, pushes it onto the main UI
 * state stack and fires OnPanelClose when it closes. A panel held in the panel field is closed
 * before a new one opens and when the node is released.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.OtherForcesNs;
using ProjectSchoolNs.UINs;
using ProjectSchoolNs.UINs.CharacterNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class OpenShopNode : MissionActionNode
    {
        public UILayer layer;
        public Shop shop;
        public MissionActionLink OnPanelClose;
        public bool CloseOnEndMission;
        private UIPanelBase panel;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (panel != null)
            {
                panel.ClosePanel();
                panel = null;
            }

            // The panel is created under the transform of the configured layer, so the same layer
            // decides both where it lives and how it is created.
            var parent = Singleton<UIManager>.Instance.GetLayerTransform(layer);
            var widget = ObjectTable.GetUIDataInstanceComponment<ProjectSchoolNs.ShopPanel>("ShopPanel", layer, parent);
            widget.SetData(shop);
            widget.OpenPanel();
            UI_Main.Instance.PushState(widget);
            // Each opening adds its own close listener, which fires the OnPanelClose port by name.
            widget.OnClose.AddListener(() =>
            {
                TryActionConnectNode("OnPanelClose");
            });
        }

        /// <summary>
        /// A held panel is closed before the base release runs.
        /// </summary>
        protected override void OnReleaseNode()
        {
            if (panel != null)
            {
                panel.ClosePanel();
                panel = null;
            }
            base.OnReleaseNode();
        }
    }
}
