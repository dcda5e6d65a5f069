/*
 * Invokes the static StopBully.OnStopBully callback when the node runs, if one is registered.
 */
using XNode;
using ProjectSchoolNs.MissionNs;

namespace Zennerix.MissionSystem
{
    public class StopBullyNode : MissionActionNode
    {
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            CharacterBehaviour.StopBully.OnStopBully?.Invoke();
        }
    }
}
