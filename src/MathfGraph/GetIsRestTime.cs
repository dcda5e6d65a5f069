/*
 * Outputs TimeModule's IsRest flag, read fresh on every request, whichever port asks.
 */
using FrameworkNs;
using ProjectSchoolNs.TimeNs;
using XNode;

/// <summary>
/// 是否是休息时间
/// </summary>
namespace MathfGraph
{
    public class GetIsRestTime : ValueGetNodeBase
    {
        public bool IsRestTime;
        protected override object OnGetValue(NodePort port)
        {
            return Module<TimeModule>.Instance.IsRest;
        }

    }

}
