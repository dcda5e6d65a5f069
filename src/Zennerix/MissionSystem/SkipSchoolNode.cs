/*
 * Holds a count and a place, but running the node does nothing and follows no link.
 */
using ProjectSchoolNs.MissionNs;
using ProjectSchoolNs.UINs;

namespace Zennerix.MissionSystem
{
    public class SkipSchoolNode : MissionActionNode
    {
        public int count;
        public string place;

        protected override void OnAction(string portName, ref NodeStateType state)
        {
        }
    }
}
