/*
 * Outputs TechnologyModule's HasResearchTarget flag, read on every request, telling a graph
 * whether a research target is set.
 */
using XNode;
using UnityEngine;
using ProjectSchoolNs;
using FrameworkNs;

/*ScriptGraph-Tag=获取变量*/
namespace MathfGraph
{
    public class GetResearchData : ValueGetNodeBase
    {
        public bool Researching;
        protected override object OnGetValue(NodePort port)
        {
            return Module<ProjectSchoolNs.TechnologyModule>.Instance.HasResearchTarget;
        }
    }

}
