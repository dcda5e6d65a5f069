/*
 * Opens a UI panel prefab on a chosen layer when the node runs and follows OnPanelClose when that
 * panel closes. The node keeps at most one panel: a new run closes the previous one first, and
 * releasing the node closes it too.
 */
using FrameworkNs;
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;
using UnityEngine;
using XNode;
using Node = XNode.Node;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(600)]
    public class UIPanelNode : MissionActionNode
    {
        #region Node Field

        [UIPrefabAsset(typeof(UIPanelBase))] public string PanelName;
        public UILayer layer;
        public MissionActionLink OnPanelClose;

        public bool CloseOnEndMission = false;

        #endregion

        private UIPanelBase panel;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (this.panel != null)
            {
                this.panel.ClosePanel();
                this.panel = null;
            }

            var parent = Singleton<UIManager>.Instance.GetLayerTransform(layer);
            // The prefab is looked up by PanelName and instantiated under the layer's transform,
            // then opened before the close listener is attached.
            var go = GameObject.Instantiate(ObjectTable.GetUIData(PanelName), parent);
            this.panel = go.GetComponent<UIPanelBase>();
            this.panel.OpenPanel();
            this.panel.OnClose.AddListener(() => { TryActionConnectNode(nameof(OnPanelClose)); });
        }

        protected override void OnReleaseNode()
        {
            if (this.panel != null)
            {
                this.panel.ClosePanel();
                this.panel = null;
            }

            base.OnReleaseNode();
        }
    }
}
