/*
 * Mission node that activates each element port of its OutPort array, named "OutPort 0", "OutPort
 * 1" and so on, in index order.
 */
using UnityEngine;

namespace Zennerix.MissionSystem
{
    public class ParallelV2Node : MissionActionNode
    {
        public MissionActionLink[] OutPort;

        protected override void OnAction(string port, ref NodeStateType state)
        {
            for (int i = 0; i < OutPort.Length; i++)
            {
                Activate(string.Format("{0} {1}", nameof(OutPort), i));
            }
        }
    }
}
