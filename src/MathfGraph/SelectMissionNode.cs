/*
 * Returns the mission id at the input index, or null when missions is null or the index lies
 * outside it; with three missions, index 3 or -1 gives null.
 */
using ProjectSchoolNs;
using UnityEngine;
using XNode;

namespace MathfGraph
{
    [Node.NodeWidth(350)]
    public class SelectMissionNode:MissionMathNodeBase
    {
        public int index;
        public long mission;
        [ProjectSchoolNs.MissionNs.MissionSelector]
        public long[] missions;

        protected override object OnGetValue(NodePort port)
        {
            var i = GetInputValue("index", index);
            if (missions != null && i >= 0 && i < missions.Length)
                return missions[i];
            return null;
        }
    }
}
