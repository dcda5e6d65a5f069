/*
 * Tells GameModeModule that the serialized game mode has started each time the node runs.
 */
using FrameworkNs;
using ProjectSchoolNs;
using ProjectSchoolNs.MissionNs;
using UnityEngine;
using XNode;

namespace Zennerix.MissionSystem
{
    public class TriggerGameModeStartNode : MissionActionNode
    {
        [SerializeField] private GameModeType gameModeType;
        protected override void OnAction(string portName, ref NodeStateType state)
        {
            FrameworkNs.Module<GameModeModule>.Instance.TriggerGameModeStarted(gameModeType);
        }
    }
}
