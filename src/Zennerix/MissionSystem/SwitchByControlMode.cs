/*
 * Routes mission flow by input mode. The Controller link fires while the FocusManager singleton
 * reports focus mode; otherwise the KeyBoard link fires.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.FocusNs;
using XNode;

namespace Zennerix.MissionSystem
{
    [XNode.Node.NodeWidth(120)] //设置宽度
    public class SwitchByControlMode : MissionActionNode
    {
        public MissionActionLink KeyBoard;
        
        public MissionActionLink Controller;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            if (Singleton<FocusManager>.Instance.IsFocusMode)
            {
                Activate(nameof(Controller));
            }
            else
            {
                Activate(nameof(KeyBoard));
            }
        }
    }
}
