/*
 * Shows or hides one target, found by name, on the first map of the main UI's dispatch panel.
 */
using System.Linq;
using Zennerix.DispatchSystem;
using ProjectSchoolNs.MissionNs;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    [Node.NodeWidth(400)]
    public class SetDispatchTarget : MissionActionNode
    {
        public string target;
        public bool visible = true;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            // Each lookup returns early when its object is missing, so a scene without the panel
            // or map, or a name with no matching target, changes nothing.
            var dispatchPanel = UI_Main.Instance?.dispatchPanel;
            if (!dispatchPanel)
                return;
            DispatchMap map = dispatchPanel.maps[0];
            if (!map)
                return;
            var find = map.Targets.FirstOrDefault(t => t.name == target);
            if (find == null)
                return;
            find.IsVisable = visible;
        }
    }
}
