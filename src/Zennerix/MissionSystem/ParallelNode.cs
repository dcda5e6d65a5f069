/*
 * Mission node with a configurable number of dynamic output ports. When activated, it calls Action
 * on every node connected to any of those ports, going through the ports in order.
 */
using Zennerix.MissionSystem;
using System.Collections.Generic;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class ParallelNode : MissionActionNode
    {
        [HideInInspector]
        public int _portCount;

        public int PortCount
        {
            // Setting the count rebuilds all dynamic ports. The names are copied out first so that
            // no port is removed while DynamicPorts is being enumerated. Then ports named
            // "parallel 0" to "parallel N-1" are added.
            set
            {
                _portCount = value;
                List<string> list = new List<string>();
                foreach (var item in base.DynamicPorts)
                {
                    list.Add(item.fieldName);
                }
                foreach (var item in list)
                {
                    RemoveDynamicPort(item);
                }
                for (int i = 0; i < _portCount; i++)
                {
                    AddDynamicOutput(typeof(MissionActionLink), Node.ConnectionType.Multiple, Node.TypeConstraint.Strict, "parallel " + i);
                }
            }
            get
            {
                return _portCount;
            }
        }

        protected override void OnAction(string port, ref NodeStateType state)
        {
            foreach (var item in DynamicPorts)
            {
                foreach (var connection in item.GetConnections())
                    (connection.node as I_MissionAction).Action(connection.fieldName);
            }
        }
    }
}
