/*
 * Extension methods that decide where a followable target is and whether it shows, preferring a
 * non-null proxy from IHasFollowableProxy over the target itself.
 */
using UnityEngine;
using FrameworkNs;
using ProjectSchoolNs.SchoolNs;
using ProjectSchoolNs.WorldNs;
using ProjectSchoolNs.DataNs;

namespace ProjectSchoolNs
{
    public static class FollowableUtil
    {
        public static Vector3 GetFollowPosition(this I_FollowableTarget followableTarget)
        {
            // 优先使用代理对象
            if (followableTarget is IHasFollowableProxy hasProxy && hasProxy.Proxy != null)
            {
                return hasProxy.Proxy.GetPosition();
            }
            
            return followableTarget.GetPosition();
        }

        public static bool GetVisible(this I_FollowableTarget followableTarget)
        {
            if (followableTarget is IHasFollowableProxy hasProxy && hasProxy.Proxy != null)
            {
                return hasProxy.Proxy.Visible;
            }

            if(followableTarget is IVisible visible)
            {
                return visible.IsVisible;
            }

            // Pattern checks fail on null, so a null target reaches this line and counts as
            // invisible; any other target without IVisible counts as visible.
            if (followableTarget == null) return false;

            return true;
        }
    }
}
