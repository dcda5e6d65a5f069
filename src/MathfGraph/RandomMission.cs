/*
 * Returns the MissionGrph from one entry of MissionList, picked by ProbabilityTool.GetCurOne with
 * each tuple's float as its weight.
 */
using Zennerix.MissionSystem;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class RandomMission : ValueGetNodeBase
    {
        public MissionGrph outValue;

        public (float, MissionGrph)[] MissionList;

        protected override object OnGetValue(NodePort port)
        {
            return ProbabilityTool.GetCurOne(MissionList, (m => m.Item1)).Item2;
        }
    }
}
