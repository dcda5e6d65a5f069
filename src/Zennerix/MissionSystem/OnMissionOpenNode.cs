/*
 * A trigger node with no members of its own; MissionGrph.InltMission stores it as OnOpen and
 * OpenMission invokes it.
 */
using MissionSystem;

namespace Zennerix.MissionSystem
{
    public class OnMissionOpenNode : MissionTriggerNode
    {
                
    }
}
