/*
 * Handler that updates display state from a red point holder.
 */
using FrameworkNs.RedPointNs;
using UnityEngine;

namespace ProjectSchoolNs.RedPointNs
{
    public interface IRedPointDisplayHandler
    {
        void UpdateState(IRedPointHolder redPointHolder);
    }

}
