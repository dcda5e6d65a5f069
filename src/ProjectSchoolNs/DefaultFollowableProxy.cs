/*
 * Proxy that forwards position queries to the wrapped I_FollowableTarget and always reports itself
 * as visible.
 */
using UnityEngine;
using FrameworkNs;

namespace ProjectSchoolNs
{
    // 可跟随对象的代理
    public class DefaultFollowableProxy : IFollowableProxy
    {
        private I_FollowableTarget followableTarget;

        // 默认代理实现，只返回自身信息
        public DefaultFollowableProxy(I_FollowableTarget followableTarget)
        {
            this.followableTarget = followableTarget;
        }

        public Vector3 GetPosition()
        {
            return followableTarget.GetPosition();
        }

        public bool Visible => true;
    }
}
