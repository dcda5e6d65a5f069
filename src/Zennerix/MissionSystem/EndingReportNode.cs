/*
 * A mission action node that opens the ending report panel on the top UI layer, with a mask and
 * game time paused, and fires its OnClose link when the panel closes. If no panel is found it logs
 * an error and fires OnClose at once, so the mission graph still moves on.
 */
using FrameworkNs;
using Zennerix;
using MissionSystem;
using ProjectSchoolNs.UINs;
using UnityEngine;
using UnityEngine.Events;
using XNode;

namespace Zennerix.MissionSystem
{
    public class EndingReportNode : MissionActionNode
    {
        public MissionActionLink OnClose;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var panel = ObjectTable.GetUIDataInstanceComponment<EndingReportPanel>("", UILayer.TopUI);
            if (panel != null)
            {
                panel.OnClose.AddListener(OnPanelClose);
                panel.needMask = true;
                panel.isTimePause = true;
                panel.OpenPanel();
            }
            else
            {
                Debug.LogError("错误，没有找到面板");
                OnPanelClose();
            }
        }

        void OnPanelClose()
        {
            // The port name matches the OnClose link field.
            TryActionConnectNode("OnClose");
        }
    }
}
