/*
 * Invokes a System.Action stored in the current mission's properties under actionPropertyName;
 * with no such entry, the null default means nothing runs.
 */
using System;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;
using NodeData = XNode.Node.NodeData;

namespace Zennerix.MissionSystem
{
    public class TriggerPropertyAction : MissionActionNode
    {
        public string actionPropertyName;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
            var action = this.CurrentMission.porperty.GetPorpertyValue<System.Action>(actionPropertyName, null);
            action?.Invoke();
        }
    }
}
