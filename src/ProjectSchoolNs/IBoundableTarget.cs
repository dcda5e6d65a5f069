/*
 * Adds GetBounds, which returns a Unity Bounds, to the followable target contract.
 */
using FrameworkNs;
using ModFrameworkNs.Publish;
using UnityEngine;

namespace ProjectSchoolNs
{
    /// <summary>
    /// 带有包围盒的可跟随对象
    /// </summary>
    public interface IBoundableTarget : I_FollowableTarget
    {
        Bounds GetBounds();
    }
}
