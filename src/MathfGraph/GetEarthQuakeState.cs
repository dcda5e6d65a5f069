/*
 * Returns whether DisasterModule's earthquake module is currently quaking, also caching the answer
 * in isEarthQuake.
 */
using FrameworkNs;
using ProjectSchoolNs.DisasterNs;
using XNode;

namespace MathfGraph
{
    public class GetEarthQuakeState : ValueGetNodeBase
    {
        public bool isEarthQuake;
        protected override object OnGetValue(NodePort port)
        {
            var module = Module<DisasterModule>.Instance;
            isEarthQuake = module.EarthquakeModule.isEarthquaking;
            return isEarthQuake;
        }
    }
}
