/*
 * Single-method contract, Explan, that takes one bool flag.
 */
using UnityEngine.UI;

namespace ProjectSchoolNs.DispatchNs
{
    public interface IShowStudentScouresinvestor
    {
        void Explan(bool explan);
    }
}
